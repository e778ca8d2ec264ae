// Stand-in for the NGUI widgets the game's file dialog uses (UIPanel, UILabel, UIButton, UIGrid).
// They keep their state on scene objects; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public float alpha = 1.0f;
}

public class UILabel : MonoBehaviour
{
    public string text = string.Empty;
    public Color color = Color.white;
}

public class UIButton : MonoBehaviour
{
    public Color defaultColor = Color.white;
    public Color disabledColor = Color.grey;
    // The colour the button shows now, as UpdateColor left it.
    public Color currentColor = Color.white;

    bool mEnabled = true;

    public bool isEnabled
    {
        get { return mEnabled; }
        set
        {
            mEnabled = value;
            UpdateColor(value, true);
        }
    }

    public void UpdateColor(bool shouldBeEnabled, bool immediate)
    {
        currentColor = shouldBeEnabled ? defaultColor : disabledColor;
    }
}

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200.0f;
    public float cellHeight = 200.0f;
    public int maxPerLine = 0;
    public bool sorted = false;

    /// <summary>
    /// Lays the children out in rows of maxPerLine (one row when 0), ordered by name when sorted.
    /// </summary>
    public void Reposition()
    {
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
            children.Add(transform.GetChild(i));

        if (sorted)
            children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

        for (int i = 0; i < children.Count; i++)
        {
            int column = maxPerLine > 0 ? i % maxPerLine : i;
            int row = maxPerLine > 0 ? i / maxPerLine : 0;
            children[i].localPosition = new Vector3(column * cellWidth, -row * cellHeight, 0.0f);
        }
    }
}
