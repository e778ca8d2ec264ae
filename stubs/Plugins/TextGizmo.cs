// Stand-in for the TextGizmo editor helper (text labels in the scene view). There is no scene view
// here, so nothing is drawn.
using UnityEngine;

public static class TextGizmo
{
    public static void Draw(Vector3 position, string text)
    {
    }
}
