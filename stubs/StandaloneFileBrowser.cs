// Stand-in for the StandaloneFileBrowser plug-in's native file dialogs. There is no dialog here: it
// prints its title and reads the chosen path from standard input; an empty line or the end of
// input cancels, giving an empty array.
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            return ReadPath(title);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            return ReadPath($"{title} ({string.Join(", ", Array.ConvertAll(extensions, e => e.Name))})");
        }

        private static string[] ReadPath(string title)
        {
            Console.WriteLine(title + ":");
            string path = Console.ReadLine();
            return string.IsNullOrEmpty(path) ? new string[0] : new[] { path };
        }
    }
}
