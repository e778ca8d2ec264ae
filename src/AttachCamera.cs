/*
 * Each physics step, moves this object to the target's position plus offset and turns it to face
 * the target; does nothing while target is null.
 */
using UnityEngine;

public class AttachCamera : MonoBehaviour
{

    Transform myTransform;
    public Transform target;
    public Vector3 offset = new Vector3(0.0f, 5.0f, -5.0f);

    // Use this for initialization
    void Start()
    {
        myTransform = transform;
    }

    void FixedUpdate()
    {
        if (target != null)
        {
            myTransform.position = target.position + offset;

            myTransform.LookAt(target.position, Vector3.up);

        }
    }
}
