using UnityEngine;

public class StartAnimation : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Requires a clip named "walk" on the animation component.
        animation.Play("walk");
        
	}
	
	// Update is called once per frame
	void Update () {
        // Set every frame; 0.7 plays the clip at 70% of its normal speed.
        animation["walk"].speed = 0.7f;
	}
}
