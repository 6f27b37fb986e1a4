using UnityEngine;

/// <summary>
/// U F O trigger. This object is the cube that will collect the right cube
/// </summary>
public class UFOTriggerController : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Place UFO somewhere horizontally between 1.9 and 8.9
		float random = Random.Range(1.9f, 8.9f);
		// Random.Range is drawn even on replay, so both paths use up the same random values.
		if (GameObject.Find ("GameData").GetComponent<GameData> ().isReplay == true) {
			// A replay puts the UFO back where the last new game placed it.
			transform.position = GameObject.Find ("GameData").GetComponent<GameData> ().UFOOriginalPosition;
		} else {
			transform.position = new Vector3 (random, transform.position.y, transform.position.z);
			// Stored so a later replay can restore this position; y and z stay as placed.
			GameObject.Find ("GameData").GetComponent<GameData> ().UFOOriginalPosition = transform.position;
		}
	}

	// Update is called once per frame
	void Update () {
	
	}
	// Collision detection 
	void OnTriggerEnter(Collider collidedObject) {
		HarvestCube (collidedObject);
	}

	void OnTriggerStay(Collider collidedObject) {
		HarvestCube (collidedObject);
	}

	/// <summary>
	/// Runs every frame the cube stays inside; each branch excludes the state it sets, Win or
	/// GameOver, so it counts once.
	/// </summary>
	void HarvestCube(Collider collidedObject) {
		if (collidedObject.gameObject.name.Contains ("Cube")) {
			// Harvest
			if (collidedObject.gameObject.GetComponent<CubeController> ().isSpecial && collidedObject.gameObject.GetComponent<CubeController> ().hasForced && collidedObject.gameObject.GetComponent<CubeController> ().isBeamed && !GameObject.Find("Tree").GetComponent<TreeController>().isSpecialCubeOnGround && GameObject.Find ("GameController").GetComponent<GameController>().currentGameState != GameController.GameState.Win) {
				// Cube has been harvested, so it cannot be destroyed on the ground
				collidedObject.gameObject.GetComponent<CubeController> ().hasHarvested = true;

				// Counting impurities
				CountImpurities(collidedObject);

				// Calculates the WinScore based on the time of the simulation
				float duration = GameObject.Find("GameData").GetComponent<GameData>().currentDuration;
				// Example: 20 s gives 2000, 80 s or more gives 500, under 8 s gives 5000; a zero
				// duration gives infinity, also clamped to 5000.
				GameObject.Find("GameData").GetComponent<GameData>().WinScore = (int)Mathf.Clamp(40000/duration,500,5000);

				// Increments an amount of the UI
				GameObject.Find ("GameData").GetComponent<GameData> ().NumberOfCompletion++;

				//SoundController: 
				//Play tada! noise
				gameObject.GetComponent<AudioSource> ().Play ();

				// Tree has been collected, so the game is won.
				GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState = GameController.GameState.Win;
				// CompareHighscore keeps the fastest time only when the state is Win, as the tests
				// show, so Win is set first.
				GameObject.Find ("GameData").GetComponent<GameData> ().CompareHighscore ();

				// Log
				Debug.Log ("Harvest completed");
			} else
			if (collidedObject.gameObject.GetComponent<CubeController> ().isSpecial && collidedObject.gameObject.GetComponent<CubeController> ().hasForced && collidedObject.gameObject.GetComponent<CubeController> ().isBeamed && GameObject.Find("Tree").GetComponent<TreeController>().isSpecialCubeOnGround && GameObject.Find("GameController").GetComponent<GameController>().currentGameState != GameController.GameState.GameOver) {
				GameObject.Find ("GameData").GetComponent<GameData> ().CompareHighscore ();
				// Increments an amount of the UI
				GameObject.Find ("GameData").GetComponent<GameData> ().NumberOfContamination++;

				// The cube that should be harvested has touched the ground already, so it now lost it beamed status
				// For this reason, GameOver activates
				GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState = GameController.GameState.GameOver;
				Debug.Log ("Harvest failed");


			}
		}
	}

	void CountImpurities(Collider collidedObject) {
		for (int i = 0; i < collidedObject.transform.childCount; i++) {
			// Descends only through children named with BaseCube; any other child is skipped along
			// with everything under it.
			if (collidedObject.transform.GetChild (i).gameObject.name.Contains ("BaseCube")) {
				GameObject.Find ("GameData").GetComponent<GameData> ().NumberOfImpurities++;
				recursiveCountImpurities(collidedObject.transform.GetChild(i).gameObject);
			}
		}
	}

	void recursiveCountImpurities(GameObject cube) {
		// Just counts it (it does not delete!)
		for (int i = 0; i < cube.transform.childCount; i++) {
			if (cube.transform.GetChild (i).gameObject.name.Contains ("BaseCube")) {
				GameObject.Find ("GameData").GetComponent<GameData> ().NumberOfImpurities++;
				recursiveCountImpurities(cube.transform.GetChild(i).gameObject);
			}
		}
	}
}
