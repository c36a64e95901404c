// Where the Player finds the repository's data/ folder: the first folder up from the working directory, or from
// the program's own folder, that holds data/.
using System;
using System.IO;

namespace Player
{
    public static class Folders
    {
        public static string Repository()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "data")) && Directory.Exists(Path.Combine(dir.FullName, "src")))
                    {
                        return dir.FullName;
                    }
                }
            }
            return Directory.GetCurrentDirectory();
        }

        public static string Data()
        {
            return Path.Combine(Repository(), "data");
        }
    }
}
