/*
 * Links a Player to this GameObject and its child camera. Start creates the Player, registers it
 * as Game1.Instance.Player and finds the child Camera and GradientBackground. Update gives the
 * player the transform position and speed and advances it unless the game is paused. It then
 * places object and camera from a camera path while the level is not initialised, and from the
 * player otherwise. Last, it passes the view pitch to the gradient background.
 */
using Discovery;
using SollaRio;

using UnityEngine;

public class NWPlayerController : MonoBehaviour {

    public Player mPlayerController;

    GradientBackground mGradientBackground;

    Resolution[] resolutions;
    int curSelectedIndex;
    Camera mView;

    internal CameraPath mCameraPath;

    public float mSpeed = 5.0f;
    public Vector3 mSimulatedMove = Vector3.zero;

    
	// Use this for initialization
	void Start () {
        mPlayerController = new Player();
        Game1.Instance.Player = mPlayerController;
        mPlayerController.mPosition = gameObject.transform.position;

        mView = gameObject.GetComponentInChildren<Camera>();
        mGradientBackground = gameObject.GetComponentInChildren<GradientBackground>();
	}
	 

	
	// Update is called once per frame
	void Update () {
        mPlayerController.mPosition = gameObject.transform.position;
        mPlayerController.mSpeed = mSpeed;

        // A non-zero mSimulatedMove overwrites the HUD's virtual joypad every frame. Zero leaves
        // the joypad alone.
        if (mSimulatedMove != Vector3.zero)
        {
            Game1.Instance.MainHUD.MoveArea.mVirtualJoyPad = mSimulatedMove;
        }

        if (!Game1.Instance.Paused)
            mPlayerController.UpdatePlayer(Time.deltaTime);

        // The camera path takes over only while mCameraPath is set and the world's level is not
        // yet initialised.
        if (mCameraPath != null && !Game1.Instance.worldMenu.WorldDetails.LevelInitialized)
        {
            mCameraPath.Update(Time.deltaTime);

            gameObject.transform.position = mCameraPath.Position;
            mView.gameObject.transform.forward = mCameraPath.Rotation;

        }
        else
        {
            gameObject.transform.position = mPlayerController.mPosition;
            // The camera sits at the player's eye height above the object.
            mView.gameObject.transform.localPosition = new Vector3(0, mPlayerController.mEyeToTorsoReal, 0);
            mView.gameObject.transform.forward = mPlayerController.mDirection;
        }

        if (mGradientBackground == null)
        {
            mGradientBackground = gameObject.GetComponentInChildren<GradientBackground>();
        }

        if (mGradientBackground == null)
            return;

        // forward.y lies in -1..1, so viewAngle lies in -π/2..π/2. For example, 0.5 gives about
        // 0.785.
        mGradientBackground.viewAngle = mView.gameObject.transform.forward.y * 0.5f * Mathf.PI;
	}

    void OnDrawGizmos()
    {
    }
    
}
