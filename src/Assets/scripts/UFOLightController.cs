using UnityEngine;

/// <summary>
/// UFO light.
/// </summary>
public class UFOLightController : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	// Collision detection 
	void OnTriggerEnter(Collider collidedObject) {
		BeamingObject (collidedObject);
	}

	/// <summary>
	/// Stay as well as Enter, so a cube already inside the beam is taken once it becomes forced or
	/// once the state allows it.
	/// </summary>
	void OnTriggerStay(Collider collidedObject) {
		BeamingObject (collidedObject);
	}

	// beams the cube up when it is inside the ufo's cube
	void BeamingObject(Collider collidedObject) {
		// Only a forced special cube, and only while the game is in none of Win, GameOver,
		// IsBeaming or OnGround.
		if (collidedObject.gameObject.name.Contains ("Cube") && GameObject.Find ("GameController").GetComponent<GameController>().currentGameState != GameController.GameState.Win && GameObject.Find ("GameController").GetComponent<GameController>().currentGameState != GameController.GameState.GameOver && GameObject.Find ("GameController").GetComponent<GameController>().currentGameState != GameController.GameState.IsBeaming && collidedObject.gameObject.GetComponent<CubeController>().isSpecial && collidedObject.gameObject.GetComponent<CubeController> ().hasForced && GameObject.Find ("GameController").GetComponent<GameController>().currentGameState != GameController.GameState.OnGround) {
			//SoundController:
			//Play beaming noise!
			gameObject.GetComponent<AudioSource> ().Play ();

			// debug statements
			Debug.Log ("Beaming it up, Monty!");

			// Beaming! Deactivate gravity and make it kinematic (not bouncin')
			collidedObject.gameObject.GetComponent<Rigidbody> ().isKinematic = true;
			collidedObject.gameObject.GetComponent<Rigidbody> ().useGravity = false;

			// becomes beamed
			collidedObject.gameObject.GetComponent<CubeController> ().isBeamed = true;

			// turns tree boolean isSpecialCubeBeamed to true
			GameObject.Find("Tree").GetComponent<TreeController>().isSpecialCubeBeamed = true;

			// if special cube is beamend but cannot be harvested, then set state to IsBeaming
			if (collidedObject.gameObject.GetComponent<CubeController> ().hasHarvested == false) {
				// Once the state is IsBeaming, the check above stops this block from running again
				// on later frames.
				GameObject.Find ("GameController").GetComponent<GameController>().currentGameState = GameController.GameState.IsBeaming;
			}

		}
	}




}
