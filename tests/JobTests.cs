/*
 * Runs the game's jobs end to end on the scene that Player.Build makes, stepping Engine directly
 * with a fixed 1/60 s frame, so results do not depend on wall-clock pacing as Player.Run's do. The
 * constructor gives each test a fresh scene, Random seeded with 20 and PlayerPrefs pointed at a
 * new temp file that Dispose deletes. The helpers drive the game by setting its state directly:
 * StartGame clicks Start and waits, OutOfRange and Harvest move the special cube, and Mouse feeds
 * one frame of input. Tests run one at a time because Engine, Time, Input and PlayerPrefs.path are
 * static and shared by every test.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of ../shared/JOBS.md, then the rules they rest on, on the scene that stubs/Player builds.
public class JobTests : IDisposable
{
    /// <summary>
    /// A fresh empty file per test, so statistics and highscores saved by one test or earlier run
    /// cannot reach another; an empty file loads as no keys, which PlayerPrefs reads as 0.
    /// </summary>
    readonly string prefs = Path.GetTempFileName();
    GameController game;

    public JobTests()
    {
        // Set before Build and the first frame, because GameData reads saved values once the
        // scripts start, as ScoresAndStatisticsLastToTheNextRun shows.
        PlayerPrefs.path = prefs;
        Random.InitState(20);
        game = Player.Build();
        // 90 frames: the first runs every OnEnable and Start, the rest let the main menu scene
        // finish setting up before a test looks at it.
        Frames(1.5f);
    }

    public void Dispose() => File.Delete(prefs);

    static void Frames(float seconds)
    {
        for (int i = 0; i < seconds * 60; i++)
            Engine.Step(1 / 60f);
    }

    /// <summary>
    /// Engine sends OnMouseDown on the frame the button goes down over a collider and OnMouseDrag
    /// on each later held frame, so a drag is Mouse(p, true) then Mouse(q, true); a frame with the
    /// button up sends nothing.
    /// </summary>
    static void Mouse(Vector3 position, bool held)
    {
        Input.mousePosition = position;
        if (held)
            Input.buttons.Add("Fire1");
        else
            Input.buttons.Remove("Fire1");
        Engine.Step(1 / 60f);
    }

    /// <summary>
    /// Valid only for a pure z rotation, whose quaternion is (0, 0, sin(a/2), cos(a/2)); for a =
    /// 90, z = w = 0.7071, atan2 gives 45 and doubling gives 90.
    /// </summary>
    static float Angle(Transform transform) => 2 * Mathf.Atan2(transform.rotation.z, transform.rotation.w) / Mathf.Deg2Rad;

    /// <summary>
    /// Find sees only live objects, so a name shared with a prefab, such as Tree, UFO or
    /// ForceSphere, finds the scene copy.
    /// </summary>
    static GameObject Find(string name) => GameObject.Find(name);

    GameData data => Find("GameData").GetComponent<GameData>();
    TreeController tree => Find("Tree").GetComponent<TreeController>();
    CubeController special => game.specialCube.GetComponent<CubeController>();
    string title => game.gameTitle.GetComponent<Text>().text;

    /// <summary>
    /// Row 0 is named InfoRow and rows 1 to 17 InfoRow (i), as Build names them.
    /// </summary>
    string Row(int i) => game.gameStatistics.transform.FindChild("Board").FindChild(i == 0 ? "InfoRow" : $"InfoRow ({i})").FindChild("Text").GetComponent<Text>().text;

    void StartGame()
    {
        game.OnClick_StartGame();
        // The state turns to GamePlay between 0.4 and 0.6 s after the click, as
        // StartButtonStartsTheGameAfterHalfASecond checks.
        Frames(0.6f);
    }

    void OutOfRange()
    {
        // A point the game treats as off screen, as SpecialCubeLeavingTheScreenEndsTheGame checks;
        // one tenth of a second is enough for it to notice.
        special.transform.position = new Vector3(11, 2, -2);
        Frames(0.1f);
    }

    // The special cube, forced, moved into the UFO's beam, which takes it up to the UFO.
    void Harvest(double secondsPlayed)
    {
        // Backdating startTime sets the play time that the win score and best time use: 20 s gives
        // a best time of 20 to 21, 100 s a WinScore of 500, 0 s one of 5000.
        data.startTime = DateTime.Now.AddSeconds(-secondsPlayed);
        Frames(0.1f);
        // Only a forced cube is beamed, so hasForced is set by hand. Build's beam collider spans
        // from 10 below the UFO up to it (center -5, size 10), so 4 below lies inside; 3 s covers
        // the beaming.
        special.hasForced = true;
        special.transform.position = Find("UFO").transform.position + new Vector3(0, -4, 0);
        Frames(3);
    }

    [Fact]
    public void MainMenuSetsUpANewGame()
    {
        Assert.Equal("Harvest on Jupiter", title);
        Assert.True(game.gameMainMenu.activeSelf);
        var view = Find("View").transform;
        // Build leaves View empty; these three are the game's own copies, put under it at startup.
        Assert.Equal(new[] { "Tree", "UFO", "ForceSphere" }, Enumerable.Range(0, view.childCount).Select(i => view.GetChild(i).name));
    }

    [Fact]
    public void StartButtonStartsTheGameAfterHalfASecond()
    {
        game.OnClick_StartGame();
        // Counted on the click itself, before the state changes.
        Assert.Equal(1, data.NumberOfGameplays);
        Frames(0.4f);
        Assert.Equal(GameController.GameState.MainMenu, game.currentGameState);
        Frames(0.2f);
        Assert.Equal(GameController.GameState.GamePlay, game.currentGameState);
        var hud = game.gameHUD.transform.FindChild("ScoreAndText");
        Assert.Equal("Hits: 0", hud.FindChild("NumOfHits").GetComponent<Text>().text);
        Assert.Equal("Impurities: 0", hud.FindChild("Impurities").GetComponent<Text>().text);
        Assert.StartsWith("Score: 0 (0.", hud.FindChild("Score").GetComponent<Text>().text);
    }

    [Fact]
    public void TreeGrowsFromItsAngles()
    {
        // One angle a level of MaxIterations 5, and a full binary tree of 5 levels holds 1 + 2 + 4
        // + 8 + 16 = 31 cubes.
        Assert.Equal(5, tree.angleAs.Count);
        Assert.All(tree.angleAs, a => Assert.InRange(a, 5, 79));
        var cubes = Object.FindObjectsOfType<CubeController>();
        Assert.Equal(31, cubes.Length);
        var specials = cubes.Where(c => c.isSpecial).ToList();
        Assert.Single(specials);
        Assert.Equal(3, specials[0].iternationNum);
        Assert.Equal("Special", specials[0].GetComponent<MeshRenderer>().material.name);
        // The first child stands on the base cube's top left corner, turned by the angle, its side shortened by the angle's cosine.
        var baseCube = Find("BaseCube").transform;
        var cubeA = Find("BaseCubeCubeA_1").transform;
        // The base cube's side is 5, so its top left corner sits 2.5 left and 2.5 up from its
        // center.
        float angle = tree.angleAs[1], side = 5 * Mathf.Cos(angle * Mathf.Deg2Rad);
        var corner = baseCube.position + new Vector3(-2.5f, 2.5f, 0);
        // The child's center lies half a diagonal, side / sqrt 2, from the corner at angle + 45
        // degrees; for angle 45, side is 3.54, the offset 2.5 and the direction 90 degrees, so the
        // center is 2.5 straight above the corner.
        var expected = corner + side / Mathf.Sqrt(2) * new Vector3(Mathf.Cos((angle + 45) * Mathf.Deg2Rad), Mathf.Sin((angle + 45) * Mathf.Deg2Rad), 0);
        Assert.True((cubeA.position - expected).magnitude < 1e-3f, $"{cubeA.position} should be {expected}");
        Assert.Equal(angle, Angle(cubeA), 2);
        // The first bar under the tree is turned by the first angle.
        Assert.Equal(tree.angleAs[0], Angle(Find("Iteration1").transform), 2);
    }

    [Fact]
    public void DraggedSphereBlastsTheCubeUnderIt()
    {
        StartGame();
        var sphere = Find("ForceSphere").transform;
        var cube = special;
        // Press on the sphere, drag it onto the cube, release; then wait up to 150 frames, 2.5 s,
        // for the hit.
        Mouse(sphere.position, true);
        Mouse(cube.transform.position, true);
        Mouse(cube.transform.position, false);
        for (int i = 0; i < 150 && data.NumberOfHits == 0; i++)
            Engine.Step(1 / 60f);
        Assert.True(data.NumberOfHits > 0);
        Assert.True(cube.hasForced);
        Assert.Same(Find("Tree").transform, cube.transform.parent);
        var body = cube.GetComponent<Rigidbody>();
        Assert.False(body.isKinematic);
        Assert.True(body.useGravity);
        // The blast leaves the cube dynamic, under gravity and moving up faster than 5 units a
        // second.
        Assert.True(body.velocity.y > 5);
    }

    [Fact]
    public void ExplosionEffectStopsAfterTwoAndAHalfSeconds()
    {
        var sphere = Find("ForceSphere").transform;
        // Steps until an explosion effect appears under the sphere, with no game started.
        while (sphere.FindChild("explosion(Clone)") == null)
            Engine.Step(1 / 60f);
        var effect = sphere.FindChild("explosion(Clone)");
        // 2.4 s and 2.6 s bracket the effect's stop at 2.5 s.
        Frames(2.4f);
        Assert.True(effect.GetComponent<ParticleSystem>().isPlaying);
        Frames(0.2f);
        Assert.False(effect.GetComponent<ParticleSystem>().isPlaying);
        Assert.False(effect.GetComponent<CFX_Demo_Translate>().enabled);
    }

    [Fact]
    public void ForcedSpecialCubeInTheBeamIsBeamedUp()
    {
        StartGame();
        var cube = special;
        cube.hasForced = true;
        // The beam's center, 5 below the UFO.
        var start = Find("UFO").transform.position + new Vector3(0, -5, 0);
        cube.transform.position = start;
        int explosions = Find("ForceSphere").transform.childCount;
        Frames(1);
        Assert.True(cube.isBeamed);
        Assert.Equal(GameController.GameState.IsBeaming, game.currentGameState);
        Assert.True(cube.GetComponent<Rigidbody>().isKinematic);
        // Rising about 2 units in one second while every body is frozen kinematic; the later check
        // finds no new explosion under the sphere during the beaming.
        Assert.InRange(cube.transform.position.y - start.y, 1.8f, 2.2f);
        Assert.All(Object.FindObjectsOfType<Rigidbody>(), b => Assert.True(b.isKinematic));
        Frames(3);
        Assert.Equal(explosions, Find("ForceSphere").transform.childCount);
    }

    [Fact]
    public void HarvestedCubeWinsCountingEveryAttachedCube()
    {
        StartGame();
        var cube = special;
        Harvest(20);
        Assert.Equal(GameController.GameState.Win, game.currentGameState);
        Assert.Equal("Completed", title);
        Assert.True(game.gameOverMenu.activeSelf);
        Assert.Equal(6, data.NumberOfImpurities);
        Assert.InRange(data.WinScore, 1900, 2000);
        Assert.Equal(1, data.NumberOfCompletion);
        // The finished game's total goes to the top of the empty list.
        Assert.Equal(data.TotalScore, data.highscoreList[0].score);
        Assert.InRange(data.bestTime, 20, 21);
        Assert.True(cube.hasHarvested);
    }

    [Fact]
    public void SpecialCubeLeavingTheScreenEndsTheGame()
    {
        StartGame();
        OutOfRange();
        Assert.Equal(1, data.NumberOfOutOfRange);
        Assert.Equal("Out of range", title);
        Assert.Equal(GameController.GameState.GameOver, game.currentGameState);
        Assert.True(game.gameOverMenu.activeSelf);
    }

    [Fact]
    public void SpecialCubeOnTheGroundIsContaminated()
    {
        StartGame();
        special.GetComponent<Rigidbody>().isKinematic = false;
        // The terrain's collider is centered at y -7 and 2 high, so its top is at -6; the cube,
        // now dynamic, falls about 2 units onto it.
        special.transform.position = new Vector3(5, -4, -2);
        Frames(1);
        Assert.Equal(1, data.NumberOfContamination);
        Assert.Equal("Contaminated", title);
        Assert.Equal(GameController.GameState.GameOver, game.currentGameState);
    }

    [Fact]
    public void ReplayKeepsTheAnglesTheUFOAndTheSpecialCube()
    {
        StartGame();
        // Taken before the loss so that the replay's tree angles, UFO position and special cube
        // can be compared with them.
        var (angles, ufo, number) = (tree.angleAs.ToList(), Find("UFO").transform.position, special.CubeNumber);
        OutOfRange();
        game.OnClick_ReplayGame();
        Frames(2);
        Assert.Equal(angles, tree.angleAs);
        Assert.Equal(ufo, Find("UFO").transform.position);
        Assert.Equal(number, special.CubeNumber);
        Assert.Equal(2, data.NumberOfGameplays);
        Assert.Equal(GameController.GameState.GamePlay, game.currentGameState);
    }

    [Fact]
    public void MainMenuButtonStartsANewRandomGame()
    {
        StartGame();
        var oldTree = Find("Tree");
        OutOfRange();
        game.OnClick_GoToMainMenu();
        Frames(1.5f);
        // Object's == treats a destroyed object as null, so the old reference compares equal to
        // null though the test still holds it.
        Assert.True(oldTree == null);
        Assert.NotNull(Find("Tree"));
        Assert.Equal(GameController.GameState.MainMenu, game.currentGameState);
        Assert.False(data.isReplay);
        Assert.Equal(0, data.WinScore);
        Assert.Equal(1, Object.FindObjectsOfType<CubeController>().Count(c => c.isSpecial));
    }

    [Fact]
    public void StatisticsBoardShowsTheGamesPlayed()
    {
        StartGame();
        OutOfRange();
        game.OnClick_ScoreHistory();
        Frames(0.6f);
        Assert.True(game.gameStatistics.activeSelf);
        Assert.Equal("Gameplays: 1", Row(1));
        Assert.Equal("Completed: 0 (0.0%)", Row(2));
        // One out-of-range game of one played is 100.0%.
        Assert.Equal("Out of range: 1 (100.0%)", Row(3));
        Assert.Equal("Contaminated: 0 (0.0%)", Row(4));
        Assert.Equal("Highscores", Row(7));
        game.OnClick_GoToMainMenuFromStats();
        Frames(0.6f);
        Assert.False(game.gameStatistics.activeSelf);
        Assert.True(game.gameMainMenu.activeSelf);
    }

    [Fact]
    public void ScoresAndStatisticsLastToTheNextRun()
    {
        StartGame();
        Harvest(20);
        int score = data.TotalScore;
        // Build clears Engine but PlayerPrefs.path still names the same file, so this is the next
        // run reading what the last one saved.
        game = Player.Build();
        Frames(0.1f);
        Assert.Equal(1, data.NumberOfGameplays);
        Assert.Equal(1, data.NumberOfCompletion);
        Assert.Equal(score, data.highscoreList[0].score);
        Assert.InRange(data.bestTime, 20, 21);
    }

    [Fact]
    public void SoundButtonPausesAndResumesAllAudio()
    {
        var sound = game.gameMainMenu.transform.FindChild("ButtonsGroup").FindChild("Sound").GetComponent<Image>();
        // Takes effect at once, with no frame stepped.
        game.OnClick_Sound();
        Assert.Equal("SoundOff", sound.sprite.name);
        Assert.True(AudioListener.pause);
        game.OnClick_Sound();
        Assert.Equal("SoundOn", sound.sprite.name);
        Assert.False(AudioListener.pause);
    }

    [Fact]
    public void InfoButtonPlacesTheTipsAndHidesThem()
    {
        game.OnClick_ShowInfo();
        Frames(0.1f);
        Assert.True(game.gameIntro.activeSelf);
        Assert.Equal("", title);
        var tips = game.gameIntro.transform;
        // Each tip sits on its object, pushed 10 further in z.
        Assert.Equal(Find("ForceSphere").transform.position + new Vector3(0, 0, 10), tips.FindChild("HarvestPlasmaTip").position);
        Assert.Equal(Find("UFO").transform.position + new Vector3(0, 0, 10), tips.FindChild("BeamTip").position);
        Assert.Equal(special.transform.position + new Vector3(0, 0, 10), tips.FindChild("SpecialCubeTip").position);
        game.OnClick_ShowInfo();
        Frames(0.1f);
        Assert.False(game.gameIntro.activeSelf);
    }

    [Fact]
    public void SoundtrackPlaysOneOfThreeTracks()
    {
        var music = game.gameTerrain.GetComponent<AudioSource>();
        // The stub's AudioSource stays playing once started, so this only shows a track was
        // started.
        Assert.True(music.isPlaying);
        Assert.Contains(music.clip.name, new[] { "Track1", "Track2", "Track3" });
    }

    [Fact]
    public void AngleButtonTurnsTowardsTheHeldMouse()
    {
        var button = Find("AngleButton").transform;
        // The camera maps screen to world one to one, so (0.5, 0.5) lies on the button's 2 by 2
        // collider at the origin. With the button up nothing turns; held, it points at atan2(0.5,
        // 0.5) = 45 degrees.
        Mouse(new Vector3(0.5f, 0.5f, 0), false);
        Assert.Equal(0, Angle(button), 2);
        Mouse(new Vector3(0.5f, 0.5f, 0), true);
        Assert.Equal(45, Angle(button), 2);
    }

    [Fact]
    public void AngleButtonStaysBetweenZeroAndNinety()
    {
        var button = Find("AngleButton").transform;
        // atan2(0.2, -0.5) is about 158 degrees and clamps to 90; the next held frame sends
        // OnMouseDrag at (0.5, -0.2), about -22 degrees, which clamps to 0.
        Mouse(new Vector3(-0.5f, 0.2f, 0), true);
        Assert.Equal(90, Angle(button), 2);
        Mouse(new Vector3(0.5f, -0.2f, 0), true);
        Assert.Equal(0, Angle(button), 2);
    }

    [Fact]
    public void SphereDragsOnlyInGamePlayAndInsideItsBounds()
    {
        var sphere = Find("ForceSphere").transform;
        var start = sphere.position;
        Mouse(start, true);
        // Before a game starts the drag leaves the sphere where it was.
        Mouse(new Vector3(5, 0, 0), true);
        Mouse(new Vector3(5, 0, 0), false);
        Assert.Equal(start, sphere.position);
        StartGame();
        Mouse(start, true);
        Mouse(new Vector3(20, 20, 0), true);
        // Far points clamp to the corners (8.9, 6) and (1.9, -3), and z stays -2.
        Assert.Equal(new Vector3(8.9f, 6, -2), sphere.position);
        Mouse(new Vector3(-20, -20, 0), true);
        Assert.Equal(new Vector3(1.9f, -3, -2), sphere.position);
    }

    [Fact]
    public void HighscoresKeepTheTenBestInOrder()
    {
        // Scores 10 to 120, then 5; with only hits set each score equals its hits, so the ten kept
        // are 120 down to 30 and 20, 10 and 5 drop out.
        foreach (int hits in Enumerable.Range(1, 12).Select(i => i * 10).Append(5))
        {
            data.ResetGameData();
            data.NumberOfHits = hits;
            data.CompareHighscore();
        }
        data.ResetGameData();
        Assert.Equal(Enumerable.Range(3, 10).Reverse().Select(i => i * 10), data.highscoreList.Select(h => h.score));
    }

    [Fact]
    public void FastestTimeIsKeptOnAWinOnlyAndTheShorterOne()
    {
        var start = DateTime.Now;
        void Finish(GameController.GameState state, int seconds)
        {
            game.currentGameState = state;
            (data.startTime, data.endTime, data.hasComparedScores) = (start, start.AddSeconds(seconds), false);
            data.CompareHighscore();
        }
        // A loss of 5 s leaves bestTime 0; wins of 20 then 30 keep 20, and a win of 10 replaces
        // it.
        Finish(GameController.GameState.GameOver, 5);
        Assert.Equal(0, data.bestTime);
        Finish(GameController.GameState.Win, 20);
        Finish(GameController.GameState.Win, 30);
        Assert.Equal(20, data.bestTime, 3);
        Finish(GameController.GameState.Win, 10);
        Assert.Equal(10, data.bestTime, 3);
    }

    [Fact]
    public void StatisticsWithNoGameplaysShowNoPercent()
    {
        game.OnClick_ScoreHistory();
        Frames(0.6f);
        Assert.Equal("Gameplays: 0", Row(1));
        Assert.Equal("Completed: 0 (0.0%)", Row(2));
        Assert.Equal("", Row(5));
    }

    [Fact]
    public void WinScoreStaysBetween500And5000()
    {
        StartGame();
        Harvest(100);
        // 100 s clamps to the floor of 500 and 0 s to the ceiling of 5000.
        Assert.Equal(500, data.WinScore);
        game.OnClick_ReplayGame();
        Frames(2);
        Harvest(0);
        Assert.Equal(5000, data.WinScore);
    }

    [Fact]
    public void OutOfRangeCubeThatLandsIsContaminatedToo()
    {
        StartGame();
        OutOfRange();
        special.GetComponent<Rigidbody>().isKinematic = false;
        Frames(3);
        // Both reasons are joined in the title, and contamination is counted once.
        Assert.Equal("Out of range, Contaminated", title);
        Assert.Equal(1, data.NumberOfContamination);
    }
}
