/*
 * Every frame, creates or truncates test.txt under the world data path and logs each .dic file in
 * mWorldDataPath. It then closes the stream if GetFile returned one.
 */
using Discovery;

using UnityEngine;

public class TestAppstorage : MonoBehaviour {

    ApplicationStorage mAppStorage;

	// Use this for initialization
    void Start()
    {
        mAppStorage = new ApplicationStorage();
	}
	
	// Update is called once per frame
	void Update () {
        // Calls Start again if the storage object has not been created yet.
        if (mAppStorage == null)
            Start();

        System.IO.Stream saveFile = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath + "test.txt", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);

        string[] files = System.IO.Directory.GetFiles(ApplicationStorage.mWorldDataPath, "*.dic");
        foreach (string s in files)
        {
            Debug.Log(s);   
        }

        if (saveFile != null)
        {
            saveFile.Close();
        }
	}
}
