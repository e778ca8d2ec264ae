// Stand-in for NGUI's UIButtonMessage: NGUI tells a clicked widget's object OnClick, and this
// component passes the click on as a message to its target, as a panel's prefab wires its buttons.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    // The object told; none means the button's own object.
    public GameObject target;
    public string functionName;

    void OnClick()
    {
        if (enabled && !string.IsNullOrEmpty(functionName))
            (target != null ? target : gameObject).SendMessage(functionName, gameObject);
    }
}
