using UnityEngine ;

public class CheckGamePad : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// GetAxis values are smoothed, in -1..1, from the input manager axis names.
		float h = Input.GetAxis("Horizontal") ;
		float v = Input.GetAxis("Vertical") ;

		// Needs a GUIText on the same object, or this throws each frame.
		GUIText s = this.gameObject.GetComponent<GUIText>() ;
		s.text = "X : " + h + "   Y : " + v ;
	}
}
