/*
 * Grows a recursive tree of cubes. Each cube scales itself, waits briefly, then spawns two smaller
 * children sized and placed like the legs of a right triangle on its top face, using the split
 * angle for its depth from the Tree's angleAs array. Children copy the depth and the limit, and
 * Start adds one, so growth stops at MaxIternations. Every frame each cube also takes part in
 * picking one special cube, colours it, checks whether it left the play area, lifts it when beamed
 * and regrows children that were removed. Shared state lives on the Tree, GameController and
 * GameData objects, found by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CubeController : MonoBehaviour {

	public float sideLength = 5f;
	public float angleA = 45f;
	/// <summary>
	/// The parent writes these in CreateCubes: sx and sy are the horizontal and vertical offsets of
	/// this cube's centre from the parent's top corner, and s is the parent's sideLength.
	/// </summary>
	public float sx;
	public float sy;
	public float s;
	public float angleB;
	/// <summary>
	/// DeleteCubes destroys a cube once its depth reaches this value, which Start sets to 999.
	/// </summary>
	public int deleteIternationNum;
	public int iternationNum;
	public int MaxIternations;
	public GameObject treeCube;
	public bool hasCreatedCubes;
	public bool isCreatingCubes;
	public int numberOfChildCubes;
	public Material defaultMaterial;
	public Material specialMaterial;
	public bool isSpecial;
	public bool isBeamed;
	public bool hasForced;
	public bool hasHarvested;
	public int CubeNumber;

	void Start () {
		hasCreatedCubes     = false;
		isCreatingCubes     = false;
		numberOfChildCubes  = 0;
		// The parent copies its depth into the clone before Start runs, so each child ends one
		// level deeper; a parent at 2 gives a child at 3.
		iternationNum++;
		deleteIternationNum = 999;
		isSpecial           = false;
		hasHarvested        = false;
	}

	// Called ONCE per frame
	void Update () {
		// Ik update eerst ieder frame: kijkt naar de geset sideLength. 
		// Vervolgens maakt ie de cube size 1 keer. Kijkt dan hoer de volgende keer de ik angle moet worden en
		// maakt dan de helft kleinere cubes. 
		if (!hasCreatedCubes && !isCreatingCubes) {
			transform.localScale = new Vector3 (sideLength, sideLength, sideLength);

			// A cube at MaxIternations never starts CreateCubes, so it stays a leaf and never
			// reaches the branch that turns its renderer on.
			if (iternationNum < MaxIternations) {
				angleA = GameObject.Find ("Tree").GetComponent<TreeController> ().angleAs [iternationNum];
				StartCoroutine (CreateCubes ());
			}
		} 
		else {
			// Spawned cubes start hidden and only show once they begin making their own children.
			transform.GetComponent<MeshRenderer> ().enabled = true;
			// Check if a cube is out of screen
			CheckIfCubeIsOutOfScreen();
		}
		SelectSpecialCube ();
		ColourSpecialCube ();
		DeleteCubes ();
		CheckChildren ();
		BeamCube ();
	}

	private void CheckIfCubeIsOutOfScreen() {
		if (isSpecial && GameObject.Find ("Tree").GetComponent<TreeController>().hasDrawnTree) {
			if (!transform.GetComponent<MeshRenderer> ().isVisible) {
			}
			// The special cube must keep z strictly between -3 and -1 and x strictly between 0 and
			// 10. Because the state switches to OutOfScreen at once, a miss is counted and
			// compared only once, even if both bounds fail in the same frame.
			if (transform.position.z <= -3f || transform.position.z >= -1f) {
				if (GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState == GameController.GameState.GamePlay) {
					GameObject.Find ("GameData").GetComponent<GameData> ().NumberOfOutOfRange++;
					GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState = GameController.GameState.OutOfScreen;
					GameObject.Find ("GameData").GetComponent<GameData> ().CompareHighscore ();
				}
			}
			if (transform.position.x <= 0f || transform.position.x >= 10f) {
				if (GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState == GameController.GameState.GamePlay) {
					GameObject.Find ("GameData").GetComponent<GameData> ().NumberOfOutOfRange++;
					GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState = GameController.GameState.OutOfScreen;
					GameObject.Find ("GameData").GetComponent<GameData>().CompareHighscore();
				}
			}
			if (GameObject.Find ("GameController").GetComponent<GameController> ().currentGameState == GameController.GameState.OutOfScreen) {
				Debug.Log ("Cube is out of screen!");
			}		
		}
	}

	private void ColourSpecialCube() {
		if (GameObject.Find ("Tree").GetComponent<TreeController> ().hasDrawnTree) {
			if (isSpecial) {
				if (GameObject.Find ("Tree").GetComponent<TreeController> ().isSpecialCubeOnGround) {
					// Once the special cube is on the ground it returns to the default material;
					// while it is airborne it re-registers itself with GameController every frame.
					transform.GetComponent<MeshRenderer> ().material = GetComponent<CubeController> ().defaultMaterial;
				} else {
					transform.GetComponent<MeshRenderer> ().material = GetComponent<CubeController> ().specialMaterial;
					GameObject.Find ("GameController").GetComponent<GameController> ().specialCube = gameObject;
				}
			} else {
				transform.GetComponent<MeshRenderer> ().material = GetComponent<CubeController> ().defaultMaterial;
			}
		}
	}

	public void BeamCube() {
		if (isBeamed) {
			if (!hasHarvested) {
				transform.Translate (Vector3.up * Time.deltaTime * 2, Space.World);
			}
		} else {
			// When the tree reports the special cube as beamed, every non-beamed cube becomes
			// kinematic, so physics stops moving it.
			if (GameObject.Find("Tree").GetComponent<TreeController>().isSpecialCubeBeamed) {
				transform.GetComponent<Rigidbody> ().isKinematic = true;
				transform.GetComponent<Rigidbody> ().useGravity = true;
			}
		}
	}

	public void SelectSpecialCube() {
		// In a replay, the special cube is the one whose CubeNumber matches the number saved by
		// the roll below.
		if (GameObject.Find ("GameData").GetComponent<GameData>().isReplay) {
			if (CubeNumber == GameObject.Find ("GameData").GetComponent<GameData>().SpecialCubeNumber) {
				isSpecial = true;
				GameObject.Find ("Tree").GetComponent<TreeController>().hasCreatedSpecialCube = true;
			}
		} else {
			if (!GameObject.Find ("Tree").GetComponent<TreeController> ().hasCreatedSpecialCube) {
				// Each cube at the chosen depth rolls every frame, with a 30% chance (0.7 or
				// higher). The first success sets hasCreatedSpecialCube, which stops all further
				// rolls, and saves its number.
				if (iternationNum == GameObject.Find ("Tree").GetComponent<TreeController> ().specialCubeIteration) {		
					float randomPercentage = UnityEngine.Random.Range (0.0f, 1.0f);
					if (randomPercentage >= 0.7f) {
						isSpecial = true;
						GameObject.Find ("Tree").GetComponent<TreeController> ().hasCreatedSpecialCube = true;
						GameObject.Find ("GameData").GetComponent<GameData> ().SpecialCubeNumber = CubeNumber;
					}
				}		
			}
		}
	}

	public void DeleteCubes() {
		if (iternationNum >= deleteIternationNum) {
			DestroyObject (gameObject);
		} 
		// Any cube at depth MaxIternations - 1 marks generation as finished; with MaxIternations
		// 6, that is depth 5.
		if (iternationNum == MaxIternations - 1) {
			GameObject.Find ("Tree").GetComponent<TreeController> ().hasCreatedAllCubes = true;
		}
	}


	private void CheckChildren() {
		// Before the tree is drawn, if no child with "BaseCube" in its name remains
		// (ForceController reparents hit cubes to Tree), clearing hasCreatedCubes makes Update
		// spawn a new pair.
		if (!GameObject.Find ("Tree").GetComponent<TreeController> ().hasDrawnTree) {
			numberOfChildCubes = 0;
			for (int i = 0; i < transform.childCount; i++) {
				GameObject firstChildOfGameobject = transform.GetChild (i).gameObject;
				if (firstChildOfGameobject.name.Contains("BaseCube")) {
					numberOfChildCubes++;		
				}
			}
			if (numberOfChildCubes == 0) {
				hasCreatedCubes = false;
			}
		}
	}

	IEnumerator CreateCubes() {
			// This is set before the wait so that Update's guard blocks a second coroutine during
			// the delay.
			isCreatingCubes = true;

			yield return new WaitForSeconds (0.1f);
			float s = transform.GetComponent<CubeController> ().sideLength;

			// a = s·cos(angleA) and b = s·sin(angleA) are the legs for hypotenuse s. For s 1 and
			// angleA 30, a is 0.866, b is 0.5 and angleB is 60.
			float a = s * Mathf.Cos (angleA * Mathf.Deg2Rad);
			float b = Mathf.Sqrt (s * s - a * a);

			angleB = 90 - angleA;

			GameObject cubeA = Instantiate (treeCube, new Vector3 (0f, 0f, 0f), transform.rotation);
			cubeA.name = name + "CubeA_" + iternationNum;
			GameObject.Find ("Tree").GetComponent<TreeController>().cubeCount++;
			cubeA.GetComponent<CubeController> ().CubeNumber = GameObject.Find ("Tree").GetComponent<TreeController>().cubeCount;

			GameObject cubeB = Instantiate (treeCube, new Vector3 (0f, 0f, 0f), transform.rotation);
			cubeB.name = name + "CubeB_" + iternationNum;
			GameObject.Find ("Tree").GetComponent<TreeController>().cubeCount++;
			cubeB.GetComponent<CubeController> ().CubeNumber = GameObject.Find ("Tree").GetComponent<TreeController>().cubeCount;

			cubeA.transform.parent = transform;
			// The rotation about the parent's pivot sets the child's tilt; localPosition below
			// overwrites its position.
			cubeA.transform.RotateAround (transform.FindChild ("CubeARotation").transform.position, new Vector3 (0f, 0f, 1f), angleA);
			cubeA.GetComponent<CubeController> ().sideLength = a / s;
			cubeA.GetComponent<CubeController> ().angleA = angleA;
			cubeA.GetComponent<CubeController> ().MaxIternations = MaxIternations;
			cubeA.GetComponent<CubeController> ().iternationNum = iternationNum;

			// xValue is half the child's diagonal. sy and sx split it into vertical and horizontal
			// parts measured from the corner (-0.5, 0.5). For angleA 30 this gives 0.612, 0.592
			// and 0.159, so localPosition is (-0.342, 1.092).
			float xValue = a / s * Mathf.Sin (0.7853982f);
			if (angleA <= 45f) {
				cubeA.GetComponent<CubeController> ().sy = Mathf.Abs (xValue * Mathf.Sin (Mathf.Deg2Rad * (45f + angleA)));
				cubeA.GetComponent<CubeController> ().sx = Mathf.Sqrt (xValue * xValue - cubeA.GetComponent<CubeController> ().sy * cubeA.GetComponent<CubeController> ().sy);
				cubeA.GetComponent<CubeController> ().s = s;
				cubeA.transform.localPosition = new Vector3 (-0.5f + cubeA.GetComponent<CubeController> ().sx, 0.5f + cubeA.GetComponent<CubeController> ().sy, 0f);
			} 
			else {
				// Above 45 degrees the horizontal offset changes sign, but Sqrt returns only the
				// positive value, so this branch subtracts sx instead. sin(45+angleB) equals
				// sin(45+angleA), so sy is unchanged.
				cubeA.GetComponent<CubeController> ().sy = Mathf.Abs (xValue * Mathf.Sin (Mathf.Deg2Rad * (45f + angleB)));
				cubeA.GetComponent<CubeController> ().sx = Mathf.Sqrt (xValue * xValue - cubeA.GetComponent<CubeController> ().sy * cubeA.GetComponent<CubeController> ().sy);
				cubeA.GetComponent<CubeController> ().s = s;
				cubeA.transform.localPosition = new Vector3 (-0.5f - cubeA.GetComponent<CubeController> ().sx, 0.5f + cubeA.GetComponent<CubeController> ().sy, 0f);
			}

			cubeB.transform.parent = transform;
			cubeB.transform.RotateAround (transform.FindChild ("CubeBRotation").transform.position, new Vector3 (0f, 0f, 1f), -angleB);
			cubeB.GetComponent<CubeController> ().sideLength = b / s;
			cubeB.GetComponent<CubeController> ().angleA = angleA;
			cubeB.GetComponent<CubeController> ().MaxIternations = MaxIternations;
			cubeB.GetComponent<CubeController> ().iternationNum = iternationNum;
			xValue = b / s * Mathf.Sin (0.7853982f);
			// cubeB mirrors cubeA around the corner (0.5, 0.5) and flips the sign of sx when
			// angleB is below 45.
			if (angleB >= 45f) {
				cubeB.GetComponent<CubeController> ().sy = Mathf.Abs (xValue * Mathf.Sin (Mathf.Deg2Rad * (45f + angleB)));
				cubeB.GetComponent<CubeController> ().sx = Mathf.Sqrt (xValue * xValue - cubeB.GetComponent<CubeController> ().sy * cubeB.GetComponent<CubeController> ().sy);
				cubeB.GetComponent<CubeController> ().s = s;	
				cubeB.transform.localPosition = new Vector3 (0.5f + cubeB.GetComponent<CubeController> ().sx, 0.5f + cubeB.GetComponent<CubeController> ().sy, 0f);
			} 
			else {		
				cubeB.GetComponent<CubeController> ().sy = Mathf.Abs (xValue * Mathf.Sin (Mathf.Deg2Rad * (45f + angleA)));
				cubeB.GetComponent<CubeController> ().sx = Mathf.Sqrt (xValue * xValue - cubeB.GetComponent<CubeController> ().sy * cubeB.GetComponent<CubeController> ().sy);
				cubeB.GetComponent<CubeController> ().s = s;
				cubeB.transform.localPosition = new Vector3 (0.5f - cubeB.GetComponent<CubeController> ().sx, 0.5f + cubeB.GetComponent<CubeController> ().sy, 0f);
			}

			// Each child uses itself as the template, so its own children are clones of it; Start
			// resets the copied flags.
			cubeA.GetComponent<CubeController> ().treeCube = cubeA;
			cubeA.GetComponent<CubeController> ().treeCube.GetComponent<MeshRenderer> ().enabled = false;

			cubeB.GetComponent<CubeController> ().treeCube = cubeB;
			cubeB.GetComponent<CubeController> ().treeCube.GetComponent<MeshRenderer> ().enabled = false;

			hasCreatedCubes = true;
			isCreatingCubes = false;
	}
}
