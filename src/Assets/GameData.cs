/*
 * Holds one round's counters and timestamps, spawn positions, lifetime statistics and a highscore
 * table of highscoreListNumber entries, and stores them in PlayerPrefs. Start builds empty table
 * entries before LoadData fills them. CompareHighscore runs once per round, ranks the score and
 * saves it. ResetGameData saves, rebuilds the table and reloads it for the next round.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class GameData : MonoBehaviour
{
	public int NumberOfHits;
	public int NumberOfImpurities;
	public int WinScore;
	public int TotalScore;
	public int SpecialCubeNumber;
	public float currentDuration;

	public DateTime startTime;
	public DateTime endTime;
	/// <summary>
	/// Replaced by the stored "BestTime" in LoadData. 0 stands for no record.
	/// </summary>
	public double bestTime = double.NaN;

    public bool isSoundOn = true;
    
	public Vector3 UFOOriginalPosition;
	public Vector3 treeSpawnPosition = new Vector3(5.720245f, -3.29843f, -2f);
	public Vector3 UFOSpawnPosition = new Vector3(0.0f, 9f, -2f);
	public Vector3 forceSpherePosition = new Vector3(2.72f, 5.2f, -2f);

	/// <summary>
	/// Fixes the table size and the number of "Highscore" + i keys that are saved and loaded.
	/// </summary>
	public int highscoreListNumber = 10;
	public List<highscore> highscoreList = new List<highscore>();

	public List<float> originalAngleAs;

	public bool isReplay;

	public int NumberOfGameplays;
	public int NumberOfCompletion;
	public int NumberOfOutOfRange;
	public int NumberOfContamination;

    /// <summary>
    /// Lets CompareHighscore work once per round; ResetGameData clears it.
    /// </summary>
    public bool hasComparedScores;

	void Start()
	{
		// LoadData writes into existing entries by index, so the table must hold
		// highscoreListNumber entries first.
		highscoreList = new List<highscore>();

		for (int i = 0; i < highscoreListNumber; i++)
		{
			highscoreList.Add(new highscore());
		}

		LoadData();

		hasComparedScores = false;
	}

	public void ResetGameData()
	{
		NumberOfHits = 0;
		NumberOfImpurities = 0;
		TotalScore = 0;
		WinScore = 0; 
		currentDuration = 0;

        hasComparedScores = false;
		// Saves first so the lifetime counters persist, then rebuilds the table from storage.
		SaveData(); 

		// Rebuilding trims the table back to highscoreListNumber, dropping the extra entry that
		// CompareHighscore appends.
		highscoreList = new List<highscore>();

		for (int i = 0; i < highscoreListNumber; i++)
		{
			highscoreList.Add(new highscore());
		}

		LoadData();
	}

	public void CompareHighscore()
	{
        if (hasComparedScores == false)
        {
            hasComparedScores = true;
            TotalScore = NumberOfHits + WinScore - NumberOfImpurities * 2;

            // Example: if the table ends with a 0 score, any total of 0 or more qualifies.
            if (TotalScore >= highscoreList[highscoreListNumber - 1].score || TotalScore >= highscoreList[0].score)
            {
                highscoreList.Add(new highscore
                {
                    score = TotalScore,
                    dateTime = startTime.ToOADate(),
                    timeSpan = (endTime - startTime).TotalSeconds
                });

                // Only the top highscoreListNumber scores are copied back. The appended entry
                // stays past that range until the next reset.
                List<highscore> sortedHighscores = highscoreList.OrderByDescending(x => x.score).ToList();

                for (int i = 0; i < highscoreListNumber; i++)
                {
                    highscoreList[i] = sortedHighscores[i];
                }
            }

            if (GameObject.Find("GameController").GetComponent<GameController>().currentGameState == GameController.GameState.Win)
            {
                // Only a win counts. Example: with no record (0), a 42.3 s round fails the first
                // test and sets 42.3 through the second; a later 38 s win then replaces it.
                if ((endTime - startTime).TotalSeconds <= bestTime)
                {
                    bestTime = (endTime - startTime).TotalSeconds;
                }
                else if (bestTime == 0)
                {
                    bestTime = (endTime - startTime).TotalSeconds;
                }
            }

            SaveData();
        }
	}

	public void LoadData()
	{
		for (int i = 0; i < highscoreListNumber; i++)
		{
			string highscore = "Highscore" + i;

			highscoreList[i].score = PlayerPrefs.GetInt(highscore);
			// PlayerPrefs returns 0 for keys that are missing, so slots with no stored data load
			// as empty.
			highscoreList[i].dateTime = PlayerPrefs.GetFloat(highscore + "dateTime");
			highscoreList[i].timeSpan = PlayerPrefs.GetFloat(highscore + "timespan");
		}

		NumberOfGameplays = PlayerPrefs.GetInt("NumberOfGameplays");
		NumberOfCompletion = PlayerPrefs.GetInt("NumberOfCompletion");
		NumberOfOutOfRange = PlayerPrefs.GetInt("NumberOfOutOfRange");
		NumberOfContamination = PlayerPrefs.GetInt("NumberOfContamination");
        bestTime = PlayerPrefs.GetFloat("BestTime");
	}


	public void SaveData()
	{
		for (int i = 0; i < highscoreListNumber; i++)
		{
			string highscore = "Highscore" + i;

			PlayerPrefs.SetInt(highscore, highscoreList[i].score);
			// PlayerPrefs stores only int, float and string values, so the double fields are
			// narrowed to float.
			PlayerPrefs.SetFloat(highscore + "dateTime", (float)highscoreList[i].dateTime);
			PlayerPrefs.SetFloat(highscore +  "timespan", (float)highscoreList[i].timeSpan);
		}

		PlayerPrefs.SetInt("NumberOfGameplays", NumberOfGameplays);
		PlayerPrefs.SetInt("NumberOfCompletion", NumberOfCompletion);
		PlayerPrefs.SetInt("NumberOfOutOfRange", NumberOfOutOfRange);
		PlayerPrefs.SetInt("NumberOfContamination", NumberOfContamination);
        PlayerPrefs.SetFloat("BestTime", (float)bestTime);
	}
}

/// <summary>
/// One table entry: the score, the round's start time as an OLE Automation date, and its length in
/// seconds.
/// </summary>
public class highscore
{
	public int score;
	public double dateTime;
	public double timeSpan;
}
