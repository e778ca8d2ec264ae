using UnityEngine;

public class MovementScript : MonoBehaviour {

    CharacterController cc;

    public float speed = 10.0f;

	// Use this for initialization
	void Awake () {
        cc = GetComponent<CharacterController>();

	}
	
	// Update is called once per frame
	void FixedUpdate () {
        // Input axes scale speed, so full tilt gives 10 units per second.
        Vector3 forward = Vector3.zero;
         
        forward.x = Input.GetAxis("Horizontal") * speed;
       forward.z = Input.GetAxis("Vertical") * speed;

        // SimpleMove takes a velocity, ignores its y part and adds gravity itself.
        cc.SimpleMove(forward);
	}
}
