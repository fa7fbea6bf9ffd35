// Stand-in for Unity's immediate-mode GUI (a renderer stand-in): it draws nothing, and keeps each pass's windows, labels and buttons with their text and place on screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseDrag, Repaint }

    /// position and delta are on the screen, from the top left; mousePosition is where the pointer falls in the GUI that is being drawn.
    public class Event
    {
        public static Event current;
        public EventType type;
        public int button;
        public Vector2 position, delta;
        public EventType rawType => type;
        public Vector2 mousePosition => GUI.ToLocal(position);
    }

    public class GUIContent { public static readonly GUIContent none = new GUIContent(); }

    public class GUIStyleState { public Color textColor; public Texture2D background; }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public TextClipping clipping;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; clipping = other.clipping;
            normal.textColor = other.normal.textColor; normal.background = other.normal.background;
        }
    }

    public class GUISkin { public GUIStyle label = new GUIStyle(), window = new GUIStyle(); }

    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { MiddleLeft, MiddleCenter }
    public enum TextClipping { Clip }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static GUISkin skin = new GUISkin();
        public static Matrix4x4 matrix;
        public static bool enabled;
        public static Color color;
        /// What the last pass drew: "window", "label" or "button", its text and its place on screen.
        public static readonly List<(string kind, string text, Rect place)> drawn = new List<(string, string, Rect)>();
        static Vector2 offset, moved;
        static Rect clip;
        static readonly Stack<(Vector2, Rect)> saved = new Stack<(Vector2, Rect)>();

        internal static void Begin(Event e)
        {
            Event.current = e; drawn.Clear();
            matrix = Matrix4x4.Scale(new Vector3(1f, 1f, 1f)); enabled = true; color = Color.white;
            offset = Vector2.zero; clip = new Rect(0f, 0f, Screen.width, Screen.height);
        }
        static Rect ToScreen(Rect r) => new Rect((r.x + offset.x) * matrix.m00, (r.y + offset.y) * matrix.m11, r.width * matrix.m00, r.height * matrix.m11);
        internal static Vector2 ToLocal(Vector2 p) => new Vector2(p.x / matrix.m00 - offset.x, p.y / matrix.m11 - offset.y);
        static void Draw(string kind, Rect r, string text) { Rect s = ToScreen(r); if (s.Overlaps(clip)) drawn.Add((kind, text, s)); }

        public static void Label(Rect r, string text, GUIStyle style) => Draw("label", r, text);
        public static void DrawTexture(Rect r, Texture texture) { }
        public static bool Button(Rect r, string text) => Button(r, text, null);
        public static bool Button(Rect r, string text, GUIStyle style)
        {
            Draw("button", r, text);
            Event e = Event.current;
            // True on the left button's MouseDown here; Unity's GUI.Button returns true when the
            // press is released over it.
            return enabled && e.type == EventType.MouseDown && e.button == 0 && r.Contains(e.mousePosition) && clip.Contains(e.position);
        }

        public static Rect Window(int id, Rect r, WindowFunction func, GUIContent content, GUIStyle style)
        {
            Draw("window", r, "");
            saved.Push((offset, clip)); clip = ToScreen(r); offset = new Vector2(r.x, r.y); moved = Vector2.zero;
            func(id);
            (offset, clip) = saved.Pop();
            return new Rect(r.x + moved.x, r.y + moved.y, r.width, r.height);
        }

        /// A drag that starts inside r moves the window by the drag.
        public static void DragWindow(Rect r)
        {
            Event e = Event.current;
            if (e.type != EventType.MouseDrag) return;
            Vector2 start = e.position - e.delta;
            if (enabled && r.Contains(ToLocal(start))) moved = new Vector2(e.delta.x / matrix.m00, e.delta.y / matrix.m11);
        }

        public static Vector2 BeginScrollView(Rect view, Vector2 scroll, Rect content)
        {
            saved.Push((offset, clip)); clip = ToScreen(view); offset = new Vector2(offset.x + view.x - scroll.x, offset.y + view.y - scroll.y);
            // Returns scroll as given and draws no scroll bars; Unity's changes it when the user
            // scrolls or drags its bars.
            return scroll;
        }
        public static void EndScrollView() => (offset, clip) = saved.Pop();
    }
}
