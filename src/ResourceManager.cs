/*
 * Keeps one ResourceManager reachable: Instance returns the stored one or else searches the scene
 * for one, and Awake stores the first instance that wakes.
 */
using UnityEngine;

public class ResourceManager : MonoBehaviour {

    private static ResourceManager mInstance = null;
    public static ResourceManager Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = GameObject.FindObjectOfType<ResourceManager>();
            }

            return mInstance;
        }
    }

    void Awake()
    {
        if (mInstance == null)
        {
            mInstance = this;
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
