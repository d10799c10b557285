using System;
using System.IO;

namespace ZENDAVO.ULogin
{
    public static class bl_ULoginUtils
    {
        /// <summary>
        /// The user's documents folder, where the file picker opens.
        /// </summary>
        public static string GetUserDocumentsPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// The path with both '\' and '/' turned into this system's separator.
        /// </summary>
        public static string ConvertPathSeparator(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
