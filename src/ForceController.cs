/*
 * Acts as a draggable bomb: every two seconds it spawns an explosion effect, plays a sound and
 * blasts nearby cubes loose from the tree. Mouse dragging moves it inside a fixed box. The first
 * click also starts the game by switching GameController from GameStart to GamePlay and recording
 * start data in GameData.
 */
using System;
using UnityEngine;

public class ForceController : MonoBehaviour {

	public GameObject explosionObject;
	public float radius = 1.0F;
	public float power = 10.0F;
	private Vector3 screenPoint;
	private Vector3 offset;
	private const float maxX = 8.9f;
	private const float minX = 1.9f;

	private const float maxY = 6f;
	private const float minY = -3f;

	private const float maxZ = -2f;
	private const float minZ = -2f;
	 
	void Start ()
	{
		// The first explosion comes after 2 seconds, then one every 2 seconds.
		InvokeRepeating ("CreateExplosion", 2, 2);
	}

	void Update() {
		
	}

	void CreateExplosion() {
			Vector3 explosionPos = transform.position;
			GameObject explosion = Instantiate (explosionObject, transform.position, transform.rotation);
			explosion.transform.parent = transform;
			transform.FindChild ("Sphere").GetComponent<AudioSource> ().Play ();

			Collider[] colliders = Physics.OverlapSphere (explosionPos, radius);
			foreach (Collider col in colliders) {
				// Matching is by name, so any collider whose name contains "Cube" counts toward
				// NumberOfHits.
				if (col.name.Contains ("Cube")) {
					GameObject.Find ("GameData").GetComponent<GameData> ().NumberOfHits++;
					col.transform.GetComponent<AudioSource> ().Play ();
					Rigidbody rb = col.GetComponent<Rigidbody> ();
				// Non-beamed cubes become dynamic and are reparented to Tree. This detaches them
				// from their parent cube, whose CheckChildren may then find no children and regrow
				// them.
				if (col.GetComponent<CubeController>().isBeamed == false) {
					rb.isKinematic = false;
					rb.useGravity = true;
					col.GetComponent<CubeController> ().hasForced = true;
					col.transform.parent = GameObject.Find ("Tree").transform;
				}
					if (rb != null) {
						rb.AddExplosionForce (power, explosionPos, radius, 1.0F);
					}			
				}
			}
	}

	void OnMouseDown () {
		if (GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState == GameController.GameState.GamePlay) {
			screenPoint = Camera.main.WorldToScreenPoint (gameObject.transform.position);
				// Records the screen depth and the object's offset from the cursor so the grab
				// point stays under the mouse while dragging.
				offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
		} else if (GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState == GameController.GameState.GameStart) {
			GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState = GameController.GameState.GamePlay;
			GameObject.Find ("GameData").GetComponent<GameData> ().startTime = System.DateTime.Now;
			GameObject.Find ("GameData").GetComponent<GameData> ().NumberOfGameplays++;
			screenPoint = Camera.main.WorldToScreenPoint (gameObject.transform.position);
			offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
		}
	}

	void OnMouseDrag () {
		if (GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState == GameController.GameState.GamePlay) {
			dragMouse();
		}
	}

	void dragMouse() {
		Vector3 curScreenPoint = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
		Vector3 curPosition = Camera.main.ScreenToWorldPoint (curScreenPoint) + offset;
		// Clamps x to 1.9–8.9 and y to -3–6; z's minimum and maximum are both -2, so z is always
		// -2.
		curPosition = new Vector3 (
			Mathf.Clamp (curPosition.x, minX, maxX),
			Mathf.Clamp (curPosition.y, minY, maxY),
			Mathf.Clamp (curPosition.z, minZ, maxZ)
		);
		transform.position = curPosition;
	}
}
