// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUIStyle, Event): not the real engine.
// There is no screen here, so GUI.Label writes the text it draws to the console.
namespace UnityEngine;

public enum TextAnchor { UpperLeft, UpperCenter }

public enum FontStyle { Normal, Bold }

public enum EventType { Layout, Repaint }

/// <summary>The GUI event being handled; the host sets it before sending OnGUI.</summary>
public class Event
{
    public static Event current { get; set; } = new Event();

    public EventType type { get; set; }
}

public class GUIStyleState
{
    public Color textColor { get; set; }
}

public class GUIStyle
{
    public GUIStyle() { }

    public GUIStyle(GUIStyle other)
    {
        alignment = other.alignment;
        fontStyle = other.fontStyle;
        fontSize = other.fontSize;
        normal.textColor = other.normal.textColor;
    }

    public TextAnchor alignment { get; set; }
    public FontStyle fontStyle { get; set; }
    public int fontSize { get; set; }
    public GUIStyleState normal { get; } = new GUIStyleState();
}

public class GUISkin
{
    public GUIStyle label { get; } = new GUIStyle();
}

public static class GUI
{
    public static GUISkin skin { get; } = new GUISkin();
    public static Color color { get; set; } = Color.white;

    public static void Label(Rect position, string text, GUIStyle style)
    {
        System.Console.WriteLine("[screen] " + text);
    }
}
