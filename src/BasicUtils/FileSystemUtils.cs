using System.IO;
using System.Linq;

namespace BasicUtils
{
    public static class FileSystemUtils
    {
        /// <summary>
        /// Drops the characters a Windows file name may not hold.
        /// </summary>
        public static string cleanupFileName(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToArray();
            return new string(name.Where(c => !invalid.Contains(c)).ToArray());
        }
    }
}
