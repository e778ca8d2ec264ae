using UnityEngine;

public class RotateScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
		// Angle is in radians, so one full turn takes about 6.3 seconds.
		gameObject.transform.RotateAroundLocal(Vector3.up, Time.deltaTime);
	}
	}
