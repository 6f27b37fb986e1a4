using UnityEngine;

/// <summary>
/// Rotates the bar whose name matches an iteration by that iteration's angleA.
/// </summary>
public class barDisplayController : MonoBehaviour {
	private TreeController treeControl;
	private bool hasRotated = false;
	// Use this for initialization
	void Start () {
		treeControl = GameObject.Find ("Tree").GetComponent<TreeController>();
	}
	
	// Update is called once per frame
	void Update () {
		// Waits until the tree is drawn, since angleAs is filled in the tree's Start. The name
		// must be Iteration plus a number, or the conversion throws.
		if (treeControl.hasDrawnTree == true && hasRotated == false) {
			// Does the object match the iteration?
			for (int i = 0; i < treeControl.angleAs.Count - 1; i++) {
				// Name is sliced, so only the number is left.
				int indexOfObject = System.Convert.ToInt32 (gameObject.name.Replace ("Iteration", string.Empty));
				// If iteration of the number matches the index, then rotate to the iteration of angleA
				if (indexOfObject - 1 == i) {
					// Object's index is 1, but angleAs' index is 0.
					gameObject.transform.Rotate (new Vector3 (0.0f, 0.0f, treeControl.angleAs [i]));
					// Without this flag the bar would turn by the same angle again every frame.
					hasRotated = true;
				}
			}
		}
	}
}
