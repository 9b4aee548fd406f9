// Stand-in for Unity's Screen and Cursor (UnityEngine): plain holders of the window size, resolutions and cursor.
namespace UnityEngine
{
    public static class Screen
    {
        static Resolution _current = new Resolution { width = 1920, height = 1080 };

        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static float dpi { get; set; } = 96f;

        public static bool fullScreen { get; set; }

        public static Resolution currentResolution
        {
            get { return _current; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorMode
    {
        Auto = 0
    }

    public static class Cursor
    {
        public static Texture2D current { get; private set; }

        /// <summary>
        /// The hotspot and cursorMode arguments are ignored in this stub; Unity uses them for the
        /// click point and the way the cursor is drawn.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            current = texture;
        }
    }
}
