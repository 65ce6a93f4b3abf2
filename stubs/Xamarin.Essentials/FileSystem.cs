// Stand-in for Xamarin.Essentials.FileSystem: the app's folders live under the folder
// named by the DRAVEBEX_DATA_DIR environment variable (default: a folder in the temp directory).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("DRAVEBEX_DATA_DIR");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Path.GetTempPath(), "DraveBex");
                return root;
            }
        }

        static string Folder(string name)
        {
            var dir = Path.Combine(Root, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string AppDataDirectory => Folder("files");

        public static string CacheDirectory => Folder("cache");
    }
}
