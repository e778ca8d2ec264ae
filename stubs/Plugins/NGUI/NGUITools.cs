// Stand-in for NGUI's NGUITools helpers that the game calls.
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// Instantiates the prefab under the parent with an identity local transform.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        return go;
    }

    /// <summary>
    /// A GameObject leaves its parent at once, so a loop over the parent's children sees it gone
    /// before the object itself is destroyed at the end of the frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj == null)
            return;
        GameObject go = obj as GameObject;
        if (go != null)
            go.transform.parent = null;
        Object.Destroy(obj);
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null)
            go.SetActive(state);
    }
}
