// Stand-in for the Unity player and the game's scene: it builds the scene that the scripts expect, runs the frame loop
// and takes the player's clicks and drags as typed commands, one a line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Player
{
    public static void Main()
    {
        var game = Build();
        Run(0.5);
        Print(game);
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.FirstOrDefault())
                {
                    case "click":
                        Click(words[1]);
                        break;
                    case "drag":
                        var numbers = words.Skip(1).Select(float.Parse).ToArray();
                        Drag(new Vector3(numbers[0], numbers[1], 0), new Vector3(numbers[2], numbers[3], 0));
                        break;
                    case "wait":
                        Run(double.Parse(words[1]));
                        break;
                    case "look":
                        Look();
                        break;
                    default:
                        Console.WriteLine("Unknown command: " + line + " (click HANDLER, drag X1 Y1 X2 Y2, wait SECONDS, look, quit)");
                        continue;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
            {
                Console.WriteLine("Cannot do: " + line);
                continue;
            }
            Print(game);
        }
    }

    // The game's scene, with every public field of GameController wired; the prefabs lie outside it.
    public static GameController Build()
    {
        Engine.Reset();
        Make("Main Camera", null, typeof(Camera)).transform.position = new Vector3(0, 0, -10);
        var view = Make("View", null);
        var game = Make("GameController", null, typeof(GameController), typeof(AudioSource)).GetComponent<GameController>();
        game.GetComponent<AudioSource>().clip = Asset<AudioClip>("GameOver");
        game.modelObject = Make("GameData", null, typeof(GameData));
        game.gameTitle = Make("Title", null, typeof(Text));
        game.gameHUD = Make("HUD", null);
        var scoreAndText = Make("ScoreAndText", game.gameHUD);
        foreach (var name in new[] { "NumOfHits", "Impurities", "Score" })
            Make(name, scoreAndText, typeof(Text));
        game.gameMainMenu = Make("MainMenu", null);
        game.SoundOn = Asset<Sprite>("SoundOn");
        game.SoundOff = Asset<Sprite>("SoundOff");
        Make("Sound", Make("ButtonsGroup", game.gameMainMenu), typeof(Image)).GetComponent<Image>().sprite = game.SoundOn;
        game.gameOverMenu = Make("GameOverMenu", null);
        game.gameStatistics = Make("Statistics", null);
        var board = Make("Board", game.gameStatistics);
        for (int i = 0; i < 18; i++)
            Make("Text", Make(i == 0 ? "InfoRow" : $"InfoRow ({i})", board), typeof(Text));
        game.gameIntro = Make("Intro", null);
        foreach (var name in new[] { "HarvestPlasmaTip", "BeamTip", "SpecialCubeTip" })
            Make(name, game.gameIntro, typeof(RectTransform));
        game.gameTerrain = Make("Terrain", null, typeof(TerrainController), typeof(AudioSource), typeof(BoxCollider));
        game.gameTerrain.transform.position = new Vector3(5, -7, -2);
        game.gameTerrain.GetComponent<BoxCollider>().size = new Vector3(40, 2, 10);
        (game.Track1, game.Track2, game.Track3) = (Asset<AudioClip>("Track1"), Asset<AudioClip>("Track2"), Asset<AudioClip>("Track3"));
        var angleButton = Make("AngleButton", null, typeof(BoxCollider), typeof(MeshRenderer), typeof(GUIController));
        angleButton.transform.position = new Vector3(0, 0, -8);
        angleButton.GetComponent<BoxCollider>().size = new Vector3(2, 2, 1);
        angleButton.GetComponent<MeshRenderer>().material = Asset<Material>("AngleButton");

        var explosion = Prefab("explosion", typeof(ParticleSystem), typeof(CFX_AutoStopLoopedEffect), typeof(CFX_Demo_Translate));
        var cube = Prefab("cube", typeof(CubeController), typeof(MeshRenderer), typeof(Rigidbody), typeof(BoxCollider), typeof(AudioSource));
        var cubeController = cube.GetComponent<CubeController>();
        cubeController.defaultMaterial = cube.GetComponent<MeshRenderer>().material = Asset<Material>("Default");
        cubeController.specialMaterial = Asset<Material>("Special");
        cube.GetComponent<Rigidbody>().isKinematic = true;
        cube.GetComponent<AudioSource>().clip = Asset<AudioClip>("Hit");
        Make("CubeARotation", cube).transform.localPosition = new Vector3(-0.5f, 0.5f, 0);
        Make("CubeBRotation", cube).transform.localPosition = new Vector3(0.5f, 0.5f, 0);

        var tree = Prefab("Tree", typeof(TreeController));
        tree.GetComponent<TreeController>().treeCube = cube;
        tree.GetComponent<TreeController>().MaxIterations = 5;
        for (int i = 1; i <= 4; i++)
        {
            var bar = Make("Iteration" + i, tree, typeof(barDisplayController), typeof(MeshRenderer));
            bar.transform.localPosition = new Vector3(-5, 4 - i, 0);
            bar.GetComponent<MeshRenderer>().material = Asset<Material>("Bar");
        }
        game.treeObject = tree;

        var ufo = Prefab("UFO", typeof(UFOTriggerController), typeof(AudioSource), typeof(BoxCollider));
        ufo.GetComponent<AudioSource>().clip = Asset<AudioClip>("Harvested");
        ufo.GetComponent<BoxCollider>().isTrigger = true;
        ufo.GetComponent<BoxCollider>().size = new Vector3(1.5f, 0.5f, 1);
        var beam = Make("Beam", ufo, typeof(UFOLightController), typeof(AudioSource), typeof(BoxCollider)).GetComponent<BoxCollider>();
        beam.GetComponent<AudioSource>().clip = Asset<AudioClip>("Beaming");
        (beam.isTrigger, beam.center, beam.size) = (true, new Vector3(0, -5, 0), new Vector3(1.5f, 10, 1));
        game.UFOObject = ufo;

        var sphere = Prefab("ForceSphere", typeof(ForceController), typeof(BoxCollider), typeof(MeshRenderer));
        sphere.GetComponent<ForceController>().explosionObject = explosion;
        (sphere.GetComponent<BoxCollider>().isTrigger, sphere.GetComponent<BoxCollider>().size) = (true, new Vector3(1, 1, 10));
        sphere.GetComponent<MeshRenderer>().material = Asset<Material>("Plasma");
        Make("Sphere", sphere, typeof(AudioSource)).GetComponent<AudioSource>().clip = Asset<AudioClip>("Explosion");
        game.forceSphereObject = sphere;
        return game;
    }

    static GameObject Make(string name, GameObject parent, params Type[] components)
    {
        var made = new GameObject(name, components);
        made.transform.parent = parent?.transform;
        return made;
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        var prefab = Make(name, null, components);
        // Unlike a Unity prefab, which is an asset outside any scene, this is an ordinary object
        // in Engine's list that is only flagged, so it and its children get no messages and Find
        // skips them.
        prefab.isPrefab = true;
        return prefab;
    }

    static T Asset<T>(string name) where T : Object, new() => new T { name = name };

    // Frames of about 1/60 s, paced by the clock, for that many seconds of real time.
    static void Run(double seconds, Action<double> beforeFrame = null)
    {
        var clock = Stopwatch.StartNew();
        for (double last = 0, now; last < seconds; last = now)
        {
            // Unity paces its own frames; here the host sleeps to about 1/60 s and passes the
            // measured gap as dt, so a late frame gets a longer step.
            Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, last + 1 / 60.0 - clock.Elapsed.TotalSeconds)));
            now = clock.Elapsed.TotalSeconds;
            beforeFrame?.Invoke(Math.Min(1, now / seconds));
            Engine.Step((float)(now - last));
        }
    }

    // As a Button's onClick: the public handler of the scene's behaviour that has it.
    static void Click(string handler)
    {
        var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        // Unity's Button calls the listeners wired to it; here the first live behaviour, in scene
        // order, whose own type declares a public parameterless method of that name is called.
        var target = Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(b => b.GetType().GetMethod(handler, flags, Type.EmptyTypes) != null);
        if (target == null)
            Console.WriteLine("No button has the handler " + handler);
        else
            target.GetType().GetMethod(handler, flags, Type.EmptyTypes).Invoke(target, null);
        Run(1 / 60.0);
    }

    // The mouse goes down at one screen point, moves to the other over half a second, and goes up.
    static void Drag(Vector3 from, Vector3 to)
    {
        Input.mousePosition = from;
        Input.buttons.Add("Fire1");
        Run(1 / 60.0);
        Run(0.5, f => Input.mousePosition = from + (to - from) * (float)f);
        Input.buttons.Remove("Fire1");
        Run(1 / 60.0);
    }

    static void Look()
    {
        foreach (var renderer in Object.FindObjectsOfType<MeshRenderer>().Where(r => r.enabled))
        {
            var q = renderer.transform.rotation;
            float z = Mathf.Atan2(2 * (q.x * q.y + q.w * q.z), 1 - 2 * (q.x * q.x + q.z * q.z)) / Mathf.Deg2Rad;
            Console.WriteLine($"{renderer.name} at {renderer.transform.position}, z {(z + 360) % 360:F0}, {renderer.material?.name}");
        }
    }

    static void Print(GameController game)
    {
        Console.WriteLine("== " + game.gameTitle.GetComponent<Text>().text);
        Console.WriteLine("Menu: " + (game.gameMainMenu.activeSelf ? "main" : game.gameOverMenu.activeSelf ? "game over" : "none")
            + ", Sound: " + game.gameMainMenu.transform.FindChild("ButtonsGroup").FindChild("Sound").GetComponent<Image>().sprite.name);
        foreach (var panel in new[] { game.gameHUD, game.gameStatistics }.Where(p => p.activeSelf))
            Console.WriteLine(string.Join(" | ", Texts(panel.transform)));
        if (game.gameIntro.activeSelf)
            for (int i = 0; i < game.gameIntro.transform.childCount; i++)
                Console.WriteLine($"{game.gameIntro.transform.GetChild(i).name} at {game.gameIntro.transform.GetChild(i).position}");
    }

    static IEnumerable<string> Texts(Transform parent) => Enumerable.Range(0, parent.childCount).Select(parent.GetChild)
        .SelectMany(c => new[] { c.GetComponent<Text>()?.text }.Where(t => !string.IsNullOrEmpty(t)).Concat(Texts(c)));
}
