/*
 * Drives an NWCharacterController from a GameObject. Each frame it copies the transform position
 * into the controller, moves it forward, may start a jump, and writes the position back. It then
 * casts a downward ray from the new position against Game1's terrain.
 */
using Discovery;

using UnityEngine;

public class NWCharController : MonoBehaviour
{
    NWCharacterController mEntityController;

    Microsoft.Xna.Framework.Ray testray;
    Microsoft.Xna.Framework.Ray rayResult;
    bool hit;

	// Use this for initialization
	void Start () {
        mEntityController = new NWCharacterController();
        mEntityController.mPosition = gameObject.transform.position;

        // This starting ray is replaced on the first Update.
        testray = new Microsoft.Xna.Framework.Ray(new Vector3(10, 21, 7), Vector3.down * 10);
	}
	
	// Update is called once per frame
	void Update () {
        mEntityController.mPosition = gameObject.transform.position;

        mEntityController.SimpleMove(Vector3.forward, Time.deltaTime);

        if (mEntityController.JumpNeeded)
        {
            // Upward velocity 6 is set only when vertical speed is under 0.05 or the controller is
            // in water, and also JumpPossible and OnGround are both true.
            if (Mathf.Abs(mEntityController.mVelocity.y) < 0.05f || mEntityController.InWater)
                if (mEntityController.JumpPossible && mEntityController.OnGround)
                    mEntityController.mVelocity.y = 6;

        }
            
                    
           

        gameObject.transform.position = mEntityController.mPosition;

        testray = new Microsoft.Xna.Framework.Ray(gameObject.transform.position, Vector3.down * 10);
        // Needs Game1.Instance and its Terrain to be non-null.
        hit = Game1.Instance.Terrain.Pick(testray, out rayResult, false, false);

        
	}

    void OnDrawGizmos()
    {
    }
}
