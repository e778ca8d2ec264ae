using UnityEngine;

/// <summary>
/// Pulses the panel alpha between 0 and 1.
/// </summary>
public class Bla : MonoBehaviour
{
   private UIPanel panel;
    // Use this for initialization
	void Start () {
        panel = gameObject.GetComponent<UIPanel>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Taking the absolute value of the sine gives a 0-to-1 pulse with a period of about 3.14
        // seconds, independent of time scale.
        panel.alpha = Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup));      
	}    
}
