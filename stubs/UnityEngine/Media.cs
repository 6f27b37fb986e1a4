// Stand-in for the Unity engine: rendering, sound and UI as placeholders. Materials, sprites and clips are names only;
// a sound that plays writes its clip's name to the console.
using System;

namespace UnityEngine
{
    public class Material : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class MeshRenderer : Component
    {
        public bool enabled = true;
        public Material material;
        public bool isVisible => enabled;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; } = true;

        public void Stop(bool withChildren) => isPlaying = false;
    }

    public class AudioListener : Component
    {
        public static bool pause;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;

        // There are no clip lengths: once played, a source stays playing.
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            if (!AudioListener.pause)
                Console.WriteLine("\u266a " + clip?.name);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Image : Component
    {
        public Sprite sprite;
    }
}
