// Stand-in for Unity's TextEditor (UnityEngine): the clipboard, kept in a static string (GUIUtility.systemCopyBuffer).
namespace UnityEngine
{
    public class TextEditor
    {
        int _selectStart;
        int _selectEnd;

        public string text { get; set; } = "";

        public string SelectedText
        {
            get
            {
                int a = System.Math.Clamp(System.Math.Min(_selectStart, _selectEnd), 0, text.Length);
                int b = System.Math.Clamp(System.Math.Max(_selectStart, _selectEnd), 0, text.Length);
                return text.Substring(a, b - a);
            }
        }

        public void SelectAll()
        {
            _selectStart = 0;
            _selectEnd = text.Length;
        }

        public void Copy()
        {
            // The text goes to a static string in this stub, not to the operating-system clipboard
            // that Unity's systemCopyBuffer uses.
            GUIUtility.systemCopyBuffer = SelectedText;
        }
    }

    public static class GUIUtility
    {
        /// <summary>The process-wide clipboard.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
