/*
 * Runs the game as a state machine that is checked every frame. Update passes currentGameState to
 * ChangeState, which shows or hides the menu, HUD, game-over and statistics panels and sets the
 * title text; Update then keeps the soundtrack going and places the info overlay. Button handlers
 * change state only after a half-second coroutine, so a state holds until something assigns a new
 * one. Tree, UFO and ForceSphere are created under "View" with fixed names, and later methods find
 * them again by those names. Scores, times and counters live on modelObject's GameData component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Replay, OutOfScreen and OnGround are passed through: ChangeState swaps them for GamePlay or
    /// GameOver the first time it sees them, so their work runs only once.
    /// </summary>
    public enum GameState
    {
        MainMenu,
        Replay,
		GamePlay,
		IsBeaming,
        OutOfScreen,
        OnGround,
		Win,
		GameOver,
        ScoreHistory,
        GameStart
    }

	public GameState currentGameState;
	public GameObject gameTitle;
	public GameObject gameHUD;
	public GameObject gameMainMenu;
	public GameObject gameOverMenu;
    public GameObject gameStatistics;
    public GameObject gameTerrain;
    public GameObject gameIntro;
    public GameObject specialCube;

	public Sprite SoundOn;
	public Sprite SoundOff;
	
	public GameObject modelObject;

	public GameObject treeObject;
	/// <summary>
	/// Guard flags: the MainMenu case calls SetupNewGame every frame, and these flags stop it from
	/// creating the same object twice until DestroyOldGame clears them.
	/// </summary>
	[SerializeField]
	private bool hasCreatedTree;
	public GameObject UFOObject;
	[SerializeField]
	private bool hasCreatedUFO;
	public GameObject forceSphereObject;
	[SerializeField]
	private bool hasCreatedForceSphere;

	public AudioClip Track1;
	public AudioClip Track2;
	public AudioClip Track3;
    
    /// <summary>
    /// Switched by OnClick_ShowInfo, but the GamePlay case sets it back to false every frame, so
    /// the overlay can only stay up outside gameplay.
    /// </summary>
    public bool showInfo;

    void Start()
    {
        hasCreatedTree = false;
        hasCreatedUFO = false;
        hasCreatedForceSphere = false;

		showInfo = false;
        currentGameState = GameState.MainMenu;
    }

    void Update() 
    {
    	// Each case runs again on every frame for as long as its state lasts. ChangeState runs
    	// before UpdateIntro, so GamePlay clears showInfo before the overlay is drawn in the same
    	// frame.
    	ChangeState(currentGameState);
        playSoundTrack();
        UpdateIntro();
    }

    void ChangeState(GameState newGameState)
    {
        switch (newGameState)
        {
            case GameState.MainMenu:
				gameMainMenu.SetActive(true);
                gameOverMenu.SetActive(false);
                gameStatistics.SetActive(false);
                gameHUD.SetActive(false);
                gameTitle.GetComponent<Text>().text = "Harvest on Jupiter";
                // Called every frame while in the menu; after the first frame the guard flags make
                // it do nothing.
                SetupNewGame();
                break;
            case GameState.Replay:
                // The rebuild for a replay already happened in WaitThenReStart, so this case only
                // moves on to GamePlay.
                currentGameState = GameState.GamePlay;
                break;
            case GameState.GamePlay: 
				// endTime is stamped every frame, so UpdateHUD shows a running clock. No other
				// case here stamps it, so Win shows the time of the last GamePlay frame.
				modelObject.GetComponent<GameData>().endTime = System.DateTime.Now;
                gameMainMenu.SetActive(false);
                gameOverMenu.SetActive(false);
                gameStatistics.SetActive(false);
                gameHUD.SetActive(true);
                gameTitle.GetComponent<Text>().text = string.Empty;
                showInfo = false;
				
                UpdateHUD();
                break;
            case GameState.IsBeaming:
                gameTitle.GetComponent<Text>().text = string.Empty;
                // Stops every Invoke pending on the sphere's ForceController, and does so again on
                // each frame of beaming.
                GameObject.Find("ForceSphere").GetComponent<ForceController>().CancelInvoke();
                UpdateHUD();
                break;
            case GameState.OutOfScreen:
                gameTitle.GetComponent<Text>().text = "Out of range";
                GameObject.Find("ForceSphere").GetComponent<ForceController>().CancelInvoke();
                // The sound plays once, because the state becomes GameOver in this same call and
                // the GameOver case plays nothing.
                GetComponent<AudioSource>().Play();

                currentGameState = GameState.GameOver;
                break;
            case GameState.OnGround:
                // The title records which failures happened. After OutOfScreen it reads "Out of
                // range", and landing turns it into "Out of range, Contaminated". If it already
                // reads that, it stays the same. Any other title becomes "Contaminated". GameOver
                // never changes the title, so it stays on screen.
                if (gameTitle.GetComponent<Text>().text == "Out of range")
                {
                    gameTitle.GetComponent<Text>().text = "Out of range, Contaminated";
                }
                else if (gameTitle.GetComponent<Text>().text == "Out of range, Contaminated")
                {
                    gameTitle.GetComponent<Text>().text = "Out of range, Contaminated";
                }
                else
                {
                    gameTitle.GetComponent<Text>().text = "Contaminated";
                }
                GameObject.Find("ForceSphere").GetComponent<ForceController>().CancelInvoke();
                GetComponent<AudioSource>().Play();

                currentGameState = GameState.GameOver;
                break;
            case GameState.Win:
            	// Win assigns no next state, so this runs every frame and the HUD keeps being
            	// rebuilt from GameData.
            	gameTitle.GetComponent<Text>().text = "Completed";

                UpdateHUD();
                gameHUD.SetActive(true);
                gameOverMenu.SetActive(true);
                gameMainMenu.SetActive(false);
                gameStatistics.SetActive(false);
                break;
            case GameState.GameOver:
			    gameHUD.SetActive(true);
                gameOverMenu.SetActive(true);
                gameMainMenu.SetActive(false);
                gameStatistics.SetActive(false);
                break;
            case GameState.ScoreHistory:
                gameTitle.GetComponent<Text>().text = string.Empty;

                // The board is filled again every frame from the current GameData values.
                UpdateStatistics();

                gameHUD.SetActive(false);
                gameOverMenu.SetActive(false);
                gameMainMenu.SetActive(false);
                gameStatistics.SetActive(true);
                break;
        }
    }

    void UpdateIntro()
    {
        if (showInfo == true)
        {
            gameIntro.SetActive(true);
            gameTitle.GetComponent<Text>().text = string.Empty;

            // Turns the sphere's world position into screen coordinates and moves the tip there.
            // This repeats every frame, so each tip follows its object.
            Vector3 harvestPlasmaCoord = Camera.main.WorldToScreenPoint(GameObject.Find("ForceSphere").transform.position);
            gameIntro.transform.FindChild("HarvestPlasmaTip").GetComponent<RectTransform>().position = harvestPlasmaCoord;

            Vector3 beamTipCoord = Camera.main.WorldToScreenPoint(GameObject.Find("UFO").transform.position);
            gameIntro.transform.FindChild("BeamTip").GetComponent<RectTransform>().position = beamTipCoord;

            // specialCube may be unassigned; in that case its tip keeps its last position.
            if (specialCube != null)
            {
                Vector3 specialCubeCoord = Camera.main.WorldToScreenPoint(specialCube.transform.position);
                gameIntro.transform.FindChild("SpecialCubeTip").GetComponent<RectTransform>().position = specialCubeCoord;
            }

        }
        else
        {
            gameIntro.SetActive(false);
        }
    }

    void playSoundTrack()
    {
        if (gameTerrain.GetComponent<AudioSource>().isPlaying == false)
        {
            // The integer overload excludes the upper bound, so the result is 1, 2 or 3 and the
            // default case is never reached.
            int randInt = Random.Range(1, 4);
            switch (randInt)
            {
                case 1:
                    gameTerrain.GetComponent<AudioSource>().clip = Track1;
                    break;
                case 2:
                    gameTerrain.GetComponent<AudioSource>().clip = Track2;
                    break;
                case 3:
                    gameTerrain.GetComponent<AudioSource>().clip = Track3;
                    break;
                default:
                    break;

            }
            // Checked every frame, so a new random track starts as soon as the terrain's
            // AudioSource stops playing.
            gameTerrain.GetComponent<AudioSource>().Play();
        }
        
    }

    void UpdateStatistics()
    {
        gameStatistics.transform.FindChild("Board").FindChild("InfoRow").FindChild("Text").GetComponent<Text>().text = "Statistics";
        gameStatistics.transform.FindChild("Board").FindChild("InfoRow (1)").FindChild("Text").GetComponent<Text>().text = "Gameplays: "
            + modelObject.GetComponent<GameData>().NumberOfGameplays;

        // With zero gameplays, 0/0 gives NaN and n/0 gives Infinity, so both are shown as 0.
        // Example: 3 completions in 8 gameplays gives 37.5, and "N1" prints "37.5%".
        float c = (float)modelObject.GetComponent<GameData>().NumberOfCompletion / modelObject.GetComponent<GameData>().NumberOfGameplays * 100;
        if (float.IsNaN(c) == true || float.IsInfinity(c) == true)
        {
            c = 0;
        }
        gameStatistics.transform.FindChild("Board").FindChild("InfoRow (2)").FindChild("Text").GetComponent<Text>().text = "Completed: "
            + modelObject.GetComponent<GameData>().NumberOfCompletion + " ("
            + c.ToString("N1") + "%)";

        float or = (float)modelObject.GetComponent<GameData>().NumberOfOutOfRange / modelObject.GetComponent<GameData>().NumberOfGameplays * 100;
        if (float.IsNaN(or) == true || float.IsInfinity(or) == true)
        {
            or = 0;
        }
        gameStatistics.transform.FindChild("Board").FindChild("InfoRow (3)").FindChild("Text").GetComponent<Text>().text = "Out of range: "
            + modelObject.GetComponent<GameData>().NumberOfOutOfRange + " ("
            + or.ToString("N1") + "%)";

        float ct = (float)modelObject.GetComponent<GameData>().NumberOfContamination / modelObject.GetComponent<GameData>().NumberOfGameplays * 100;
        if (float.IsNaN(ct) == true || float.IsInfinity(ct) == true)
        {
            ct = 0;
        }
        gameStatistics.transform.FindChild("Board").FindChild("InfoRow (4)").FindChild("Text").GetComponent<Text>().text = "Contaminated: "
            + modelObject.GetComponent<GameData>().NumberOfContamination + " ("
            + ct.ToString("N1") + "%)";

        // A bestTime of 0 means no fastest time exists yet, and that is also what GameData loads
        // when no "BestTime" key is stored. The row is left blank.
        if (modelObject.GetComponent<GameData>().bestTime == 0)
        {
            gameStatistics.transform.FindChild("Board").FindChild("InfoRow (5)").FindChild("Text").GetComponent<Text>().text = string.Empty;
        }
        else
        {
            gameStatistics.transform.FindChild("Board").FindChild("InfoRow (5)").FindChild("Text").GetComponent<Text>().text = "Fastest: "
                + modelObject.GetComponent<GameData>().bestTime.ToString("N1") + "s";
        }

        gameStatistics.transform.FindChild("Board").FindChild("InfoRow (6)").FindChild("Text").GetComponent<Text>().text = string.Empty;
        gameStatistics.transform.FindChild("Board").FindChild("InfoRow (7)").FindChild("Text").GetComponent<Text>().text = "Highscores";

        for (int j = 0; j < modelObject.GetComponent<GameData>().highscoreListNumber; j++)
        {
            // Highscore rows start at "InfoRow (8)". Entry j goes to row 8 + j, so j = 0 fills
            // "InfoRow (8)" with "1. score (time s)".
            int startingInt = 8;
            // A score of 0 counts as an empty slot and is shown as a blank row.
            if (modelObject.GetComponent<GameData>().highscoreList[j].score != 0)
            {
                gameStatistics.transform.FindChild("Board").FindChild("InfoRow (" + (startingInt + j) + ")").FindChild("Text").GetComponent<Text>().text = (j + 1) + ". "
                    + modelObject.GetComponent<GameData>().highscoreList[j].score + " ("
                    + modelObject.GetComponent<GameData>().highscoreList[j].timeSpan.ToString("N1") + "s)";
            }
            else
            {
                gameStatistics.transform.FindChild("Board").FindChild("InfoRow (" + (startingInt + j) + ")").FindChild("Text").GetComponent<Text>().text = string.Empty;
            }
        }
    }

    void UpdateSound()
    {
        if (modelObject.GetComponent<GameData>().isSoundOn)
        {
            gameMainMenu.transform.FindChild("ButtonsGroup").FindChild("Sound").GetComponent<Image>().sprite = SoundOn;
            // AudioListener.pause pauses all audio at once, which includes the soundtrack on
            // gameTerrain.
            AudioListener.pause = false;
        }
        else
        {
            gameMainMenu.transform.FindChild("ButtonsGroup").FindChild("Sound").GetComponent<Image>().sprite = SoundOff;
            AudioListener.pause = true;
        }
    }

    void UpdateHUD()
    {
        // Example: 12 hits, WinScore 5 and 3 impurities give 12 + 5 - 6 = 11. Each impurity costs
        // two points.
        modelObject.GetComponent<GameData>().TotalScore = modelObject.GetComponent<GameData>().NumberOfHits + modelObject.GetComponent<GameData>().WinScore - modelObject.GetComponent<GameData>().NumberOfImpurities * 2;
        // The duration comes from the two GameData timestamps, so it only moves while endTime
        // keeps being stamped.
        modelObject.GetComponent<GameData>().currentDuration = (float)(modelObject.GetComponent<GameData>().endTime - modelObject.GetComponent<GameData>().startTime).TotalSeconds;
        gameHUD.transform.FindChild("ScoreAndText").FindChild("NumOfHits").GetComponent<Text>().text = "Hits: " + modelObject.GetComponent<GameData>().NumberOfHits;
        gameHUD.transform.FindChild("ScoreAndText").FindChild("Impurities").GetComponent<Text>().text = "Impurities: " + modelObject.GetComponent<GameData>().NumberOfImpurities;
        gameHUD.transform.FindChild("ScoreAndText").FindChild("Score").GetComponent<Text>().text = "Score: " + modelObject.GetComponent<GameData>().TotalScore 
            + " (" + modelObject.GetComponent<GameData>().currentDuration.ToString("N1") + "s)";
    }

    void DestroyOldGame()
    {
        // Finds the objects by the names that SetupNewGame gave them.
        Destroy(GameObject.Find("Tree").gameObject);
        Destroy(GameObject.Find("UFO").gameObject);
        Destroy(GameObject.Find("ForceSphere").gameObject);

        // The flags are cleared so that the next call to SetupNewGame creates all three objects
        // again.
        hasCreatedUFO = false;
        hasCreatedTree = false;
        hasCreatedForceSphere = false;
        // ResetGameData clears the round's counters, saves to PlayerPrefs and reloads the
        // highscores.
        modelObject.GetComponent<GameData>().ResetGameData();
    }

    void SetupNewGame()
    {
        // Every spawned object is parented to "View" and takes its rotation.
        GameObject viewObject = GameObject.Find("View");

        if (hasCreatedTree == false)
        {
            hasCreatedTree = true;
            GameObject treeObjectInstance = Instantiate(treeObject, modelObject.GetComponent<GameData>().treeSpawnPosition, viewObject.transform.rotation);
			// Renamed from the default "(Clone)" name so that GameObject.Find("Tree") locates it.
			treeObjectInstance.gameObject.name = "Tree";
            treeObjectInstance.transform.parent = viewObject.transform;
        }

        if (hasCreatedUFO == false)
        {
            hasCreatedUFO = true;
            GameObject UFOObjectInstance = Instantiate(UFOObject, modelObject.GetComponent<GameData>().UFOSpawnPosition, viewObject.transform.rotation);
			UFOObjectInstance.gameObject.name = "UFO";
            UFOObjectInstance.transform.parent = viewObject.transform;
        }

        if (hasCreatedForceSphere == false)
        {
            hasCreatedForceSphere = true;
            GameObject forceSphereObjectInstance = Instantiate(forceSphereObject, modelObject.GetComponent<GameData>().forceSpherePosition, viewObject.transform.rotation);
			forceSphereObjectInstance.gameObject.name = "ForceSphere";
            forceSphereObjectInstance.transform.parent = viewObject.transform;
        }
    }

	public void OnClick_StartGame()
    {
        // The gameplay count goes up at click time, before the delay.
        GameObject.Find("GameData").GetComponent<GameData>().NumberOfGameplays++;
        // The coroutine is started by name, so this string must match the method name exactly.
        StartCoroutine("WaitThenStartGame");
    }


    IEnumerator WaitThenStartGame()
    {
        // The state changes 0.5 s after the click. The timer starts when gameplay begins, not when
        // the button is pressed.
        yield return new WaitForSeconds(0.5f);
        modelObject.GetComponent<GameData>().startTime = System.DateTime.Now;
        currentGameState = GameState.GamePlay;
    }

    public void OnClick_ReplayGame()
    {
        StartCoroutine("WaitThenReStart");
    }

    IEnumerator WaitThenReStart()
    {
        yield return new WaitForSeconds(0.5f);
        // DestroyOldGame must run before SetupNewGame: it clears the guard flags, and without that
        // SetupNewGame would create nothing. Its ResetGameData also saves the count that was just
        // increased.
        GameObject.Find("GameData").GetComponent<GameData>().NumberOfGameplays++;
        DestroyOldGame();
        modelObject.GetComponent<GameData>().isReplay = true;
        SetupNewGame();
        currentGameState = GameState.Replay;
        
        // The timer starts after the rebuild. Replay becomes GamePlay on the next frame.
        modelObject.GetComponent<GameData>().startTime = System.DateTime.Now;
    }

	public void OnClick_GoToMainMenu()
    {
        StartCoroutine("WaitThenGoToMainMenu");
    }

    IEnumerator WaitThenGoToMainMenu()
    {
        yield return new WaitForSeconds(0.5f);
        // Clears the round and resets the flags, so the MainMenu case can spawn fresh objects.
        DestroyOldGame();
        modelObject.GetComponent<GameData>().isReplay = false;
        currentGameState = GameState.MainMenu;
    }

    public void OnClick_GoToMainMenuFromStats()
    {
        StartCoroutine("WaitThenGoToMainMenuFromStats");
    }

    IEnumerator WaitThenGoToMainMenuFromStats()
    {
        yield return new WaitForSeconds(0.5f);
        // No DestroyOldGame here: the objects from the menu still exist and their flags are set,
        // so MainMenu's SetupNewGame leaves them alone.
        currentGameState = GameState.MainMenu;
    }

    public void OnClick_ScoreHistory()
    {
        StartCoroutine("WaitThenGoToStatistics");
    }

    IEnumerator WaitThenGoToStatistics()
    {
        yield return new WaitForSeconds(0.5f);
        currentGameState = GameState.ScoreHistory;
    }

    public void OnClick_Sound()
    {
        // Flips the stored setting, then UpdateSound applies it to the button sprite and to the
        // global audio pause.
        if (modelObject.GetComponent<GameData>().isSoundOn)
        {
            modelObject.GetComponent<GameData>().isSoundOn = false;
        }
        else
        {
            modelObject.GetComponent<GameData>().isSoundOn = true;
        }

        UpdateSound();
    }

    public void OnClick_ShowInfo()
    {
        if (showInfo)
        {
            showInfo = false;
        }
        else
        {
            showInfo = true;
        }
    }
}
