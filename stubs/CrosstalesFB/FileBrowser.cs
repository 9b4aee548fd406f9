// Stand-in for Crosstales File Browser (Crosstales.FB): the OS file dialog becomes a console prompt.
// It prints the dialog title (and extensions) and reads the chosen path from standard input; an
// empty line or the end of input is Cancel and returns string.Empty, which the callers test for.
using System;

namespace Crosstales.FB
{
    public static class FileBrowser
    {
        public static string OpenSingleFile(params string[] extensions)
        {
            return OpenSingleFile("Open File", string.Empty, extensions);
        }

        public static string OpenSingleFile(string title, string directory, params string[] extensions)
        {
            return Ask("Open file", title, directory, extensions);
        }

        public static string OpenSingleFolder(string title, string directory)
        {
            return Ask("Open folder", title, directory, null);
        }

        public static string SaveFile(string defaultName, params string[] extensions)
        {
            return SaveFile("Save File", string.Empty, defaultName, extensions);
        }

        public static string SaveFile(string title, string directory, string defaultName, params string[] extensions)
        {
            return Ask("Save file", title + " (default name: " + defaultName + ")", directory, extensions);
        }

        private static string Ask(string kind, string title, string directory, string[] extensions)
        {
            string line = "[" + kind + "] " + title;
            if (!string.IsNullOrEmpty(directory))
            {
                line += " in " + directory;
            }
            if (extensions != null && extensions.Length > 0)
            {
                line += " [" + string.Join(", ", extensions) + "]";
            }
            Console.WriteLine(line);
            Console.Write("Path (empty = Cancel): ");
            string answer = Console.ReadLine();
            return string.IsNullOrWhiteSpace(answer) ? string.Empty : answer.Trim();
        }
    }
}
