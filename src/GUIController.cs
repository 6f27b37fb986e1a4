/*
 * Each frame, a ray cast from the main camera through the mouse is tested against the
 * AngleButton's box collider. While it hits and Fire1 is held, the button turns about Z by the
 * mouse's world-space angle around the origin, clamped to 0–90 degrees. Start saves the base
 * rotation that every turn starts from.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIController : MonoBehaviour {

	public bool hasClickedAngleButton;
	public bool hasClickedMaterialsButton;
	public Quaternion originalAngleButtonRotation;
	public int iternationControlNumber;

	void Start () {
		// Even setten welke buttons allemaal off zijn..	
		hasClickedAngleButton       = false;
		hasClickedMaterialsButton   = false;
		originalAngleButtonRotation = GameObject.Find ("AngleButton").transform.rotation;
		iternationControlNumber     = 1;
	}

	void Update() {

		Ray ray = GameObject.Find ("Main Camera").GetComponent<Camera> ().ScreenPointToRay (Input.mousePosition);
		RaycastHit hit;
		// Check voor relatieve eenvoud enkel of de mousePointer op de sprite zit
		if (GameObject.Find ("AngleButton").transform.GetComponent<BoxCollider> ().Raycast (ray, out hit, 10000f)) {
			hasClickedAngleButton = true;
		} else {
			hasClickedAngleButton = false;
		}

		if (hasClickedAngleButton) {			
			// En of we op mousedrag zitten
			if (Input.GetButton ("Fire1")) {
				Vector3 mousePosition = GameObject.Find ("Main Camera").GetComponent<Camera> ().ScreenToWorldPoint (Input.mousePosition);
				float buttonX = mousePosition.x;
				float buttonY = mousePosition.y;

				// Example: a world point (1,1) gives 45; (-1,1) gives 135, clamped to 90; any
				// point below the x-axis gives a negative angle, clamped to 0.
				float buttonAngle = Mathf.Round(Mathf.Atan2 (buttonY, buttonX) * 180.0f / Mathf.PI);
				if (buttonAngle >= 90f) {
					buttonAngle = 90f;
				}
				if (buttonAngle <= 0f) {
					buttonAngle = 0f;
				}
				// The rotation is reset first so the angle is absolute and does not add up frame
				// after frame.
				GameObject.Find ("AngleButton").transform.rotation = originalAngleButtonRotation;
				GameObject.Find ("AngleButton").transform.Rotate (new Vector3 (0, 0, buttonAngle));

			} else {
				return;
			}
		}
	}

	public void OnClickAngleButton() {
		hasClickedAngleButton = true;
		hasClickedMaterialsButton = false;
	}
}
