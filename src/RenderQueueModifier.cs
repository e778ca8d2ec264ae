using UnityEngine;

/// <summary>
/// RenderQueueModifier sets the renderQueue for an object.
/// </summary>
public class RenderQueueModifier : MonoBehaviour
{
    /// <summary>
    /// The RenderQueue Value
    /// </summary>
    public int renderQueue = 1000;

    /// <summary>
    /// Applies the renderQueue to the object's material
    /// </summary>
    void Start()
    {
        // Applied only once at start, so later changes to the field have no effect.
        renderer.material.renderQueue = renderQueue;
    }
}
