using UnityEngine;

public class TerrainController : MonoBehaviour {
	// Use this for initialization
	void Start () {
		
	}

	// Update is called once per frame
	void Update () {
		
	}

	// Is called when something is colliding
	void OnCollisionEnter(Collision col) {
		// Counts only the special cube's first ground contact; once the tree's
		// isSpecialCubeOnGround is set, later touches by any cube are ignored.
		if (col.gameObject.name.Contains ("Cube") && col.gameObject.GetComponent<CubeController>().isSpecial && !GameObject.Find("Tree").GetComponent<TreeController>().isSpecialCubeOnGround) {
			// debuggin statement
			Debug.Log("Cube has touched ground!");

			// Increments contaimination counter and checks to see if there's a new highscore
			GameObject.Find("GameData").GetComponent<GameData>().NumberOfContamination++;
			// Setting this flag stops the same cube being counted again on later collisions.
			GameObject.Find ("Tree").GetComponent<TreeController> ().isSpecialCubeOnGround = true;
			GameObject.Find("GameData").GetComponent<GameData>().CompareHighscore();

			// Updates the current game state to OnGround
			GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState = GameController.GameState.OnGround;
		}

	}
}
