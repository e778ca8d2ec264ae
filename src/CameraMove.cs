using UnityEngine;

public class CameraMove : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		// High frame-rate cap so movement stays smooth; speed does not depend on it.
		Application.targetFrameRate = 300 ; 
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Scaling by deltaTime gives 3 units per second along +z at any frame rate.
		transform.position = transform.position + new Vector3(0, 0, Time.deltaTime*3);
	}
}
