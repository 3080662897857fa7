/*
 * Builds a file path that does not exist yet from a folder, the cleaned base name, the station ID
 * and a timestamp in yyyyMMdd HHmmss form, and puts a counter before the extension when that name
 * is already taken.
 */
using System;
using System.IO;
using System.IO.Compression;




namespace SolviTec.FileIO
{
    public class FileUtils
    {
        /// <summary>
        /// Uses Preferences.dataPath as the folder.
        /// </summary>
        public static string incrementFileName(string filename, DateTime date)
        {
            string path = Preferences.dataPath;
            return incrementFileName(path, filename, date);
        }
        public static string incrementFileName(string path, string filename, DateTime date)
        {
            int i = 0;
            int li = 0;

            string xf = null;
            string ret = null;

            string ext = "";
            string bare = "";

            try
            {


                // An empty path throws here, so the method returns null.
                if (path.Substring(path.Length - 1) != "\\")
                {
                    path += "\\";
                }

                li = filename.LastIndexOf('.');

                // Because the test is li > 0, a name that starts with a dot, such as .log, stays
                // whole and gets no extension.
                if (li > 0)
                {
                    ext = filename.Substring(li);
                    bare = filename.Substring(0, li);
                }
                else
                {
                    bare = filename;
                }
            bare = path + BasicUtils.FileSystemUtils.cleanupFileName(bare) + " "+ AAA.AppCredentials.stationID + string.Format(" {0:yyyyMMdd HHmmss}", date);

                xf = bare + ext;

                // The first clash gives name(0).ext, the next name(1).ext, and so on.
                while (File.Exists(xf))
                {
                    xf = bare + "(" + i++ + ")" + ext;
                }
             

                ret = xf;
            }
            catch (Exception ex)
            {
                ret = null;
            }
            return ret;

        }
    }
}
