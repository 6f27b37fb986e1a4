using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tree controller.
/// </summary>
public class TreeController : MonoBehaviour {

	///
	/// Variables
	///

	/// <summary>
	/// How many iternations deep the tree has. Only used to handle the largest cube!
	/// </summary>
	public int MaxIterations = 3;
	/// <summary>
	/// The angleAs of all the cubes.
	/// </summary>
	public List<float> angleAs;
	/// <summary>
	/// The angleB of all the cubes.
	/// </summary>
	public float angleB;
	/// <summary>
	/// If false: the tree must be drawn!
	/// </summary>
	public bool hasDrawnTree;
	/// <summary>
	/// How big the tree will be.
	/// </summary>
	public float startSize = 5.0f;
	/// <summary>
	/// The iteration number passed on to the base cube, so only a part of the tree is shown.
	/// </summary>
	public int deleteIternationNum;
	/// <summary>
	/// The tree cube, which will spawn when the tree is drawn.
	/// </summary>
	public GameObject treeCube;
	/// <summary>
	/// If true, the tree has no more cubes to spawn
	/// </summary>
	public bool hasCreatedAllCubes;
	public int cubeCount = 0;
	public int specialCubeIteration;
	public bool hasCreatedSpecialCube = false;
	/// <summary>
	/// If true, the special cube has been beamed up.
	/// </summary>
	public bool isSpecialCubeBeamed = false;
	/// <summary>
	/// If true, the special cube has touched the ground.
	/// </summary>
	public bool isSpecialCubeOnGround = false;

	// Use this for initialization
	void Start () {
		// Create angles
		GenerateAngleAs(GameObject.Find ("GameData").GetComponent<GameData>().isReplay);

		// Reset variables
		cubeCount = 0;
		// Start always resets this to 3, overriding any value set in the Inspector.
		specialCubeIteration = 3;
		hasCreatedSpecialCube = false;
		isSpecialCubeBeamed = false;
		isSpecialCubeOnGround = false;

		// Draw tree
		DrawTree ();
	}

	// Update is called once per frame
	void Update () {
		// Show only a part of the tree
		SetDeleteNum (deleteIternationNum);
	}
	/// <summary>
	/// Generates the angle as.
	/// </summary>
	public void GenerateAngleAs(bool replay) {
		// A new round draws fresh angles and stores them in GameData. A replay reuses that stored
		// list so the tree grows the same way again.
		if (replay == false) {
			angleAs = new List<float> ();
			// One angle per iteration. With int arguments Random.Range gives whole degrees from 5
			// to 79.
			for (int i = 0; i < MaxIterations; i++) {
				// Add a random angle between 5 and 80
				angleAs.Add (Random.Range (5, 80));
			}
			GameObject.Find ("GameData").GetComponent<GameData> ().originalAngleAs = new List<float> ();
			// This shares the list itself rather than copying it, so GameData always sees the same
			// angles as this tree.
			GameObject.Find ("GameData").GetComponent<GameData> ().originalAngleAs = angleAs;
		} else {
			// A replay needs an earlier round to have filled originalAngleAs with at least one
			// angle, because DrawTree reads angleAs[0].
			angleAs = GameObject.Find ("GameData").GetComponent<GameData> ().originalAngleAs;
		}


	}
		
	private void DrawTree() {
		deleteIternationNum = 999;
		GameObject newTreeCube = GameObject.Instantiate (treeCube, transform.position, transform.rotation);
		// Rename object to BaseCube
		newTreeCube.name = "BaseCube";
		// Set cube properties
		newTreeCube.GetComponent<CubeController> ().sideLength = startSize;
		newTreeCube.GetComponent<CubeController> ().angleA = angleAs [0];
		newTreeCube.GetComponent<CubeController> ().iternationNum = 0;
		newTreeCube.GetComponent<CubeController> ().MaxIternations = MaxIterations;
		newTreeCube.GetComponent<CubeController> ().treeCube = newTreeCube;
		// Set parent
		newTreeCube.transform.parent = gameObject.transform;
		// Tree has been drawn!
		hasDrawnTree = true;
	}
		
	/// <summary>
	/// Runs every frame from Update. Only direct children whose name contains BaseCube get the
	/// number, so nothing changes until DrawTree has parented one.
	/// </summary>
	public void SetDeleteNum(int deleteNumber) {
		// Base cube has to be found
		int count = gameObject.transform.childCount;
		for (int i = 0; i < count; i++) {
			GameObject cube = gameObject.transform.GetChild (i).gameObject;
			// If base cube, update all cubes' deleteIterationNum :)
			if (cube.name.Contains ("BaseCube")) {
				cube.GetComponent<CubeController> ().deleteIternationNum = deleteNumber;
			}
		}
	}
}
