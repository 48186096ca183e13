using System.IO;

namespace drabetia.share.utils
{
    public class CMyDirectory
    {
        /// <summary>
        /// same as: <see cref="System.IO.Directory.Delete(string, bool)"/>
        /// if recursive is false or first call with recursive on failure is
        /// not true. if recursive is true and first call on failure.
        /// </summary>
        /// <param name="path">
        /// <see cref="System.IO.Directory.Delete(string, bool)"/>
        /// </param>
        /// <param name="recursive">
        /// <see cref="System.IO.Directory.Delete(string, bool)"/>
        /// </param>
        public static void Delete(string path, bool recursive)
        {
            try
            {
                Delete(path, recursive, false);
            }
            catch
            {
                if (recursive)
                {
                    Delete(path, recursive, true);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// same as: <see cref="System.IO.Directory.Delete(string, bool)"/>
        /// with parameters more.
        /// </summary>
        /// <param name="path">
        /// <see cref="System.IO.Directory.Delete(string, bool)"/>
        /// </param>
        /// <param name="recursive">
        /// <see cref="System.IO.Directory.Delete(string, bool)"/>
        /// </param>
        /// <param name="forceAttributes">whether to clear attribute.</param>
        public static void Delete(string path, bool recursive, bool forceAttributes)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            if (forceAttributes)
            {
                ClearAttributes(path);
            }

            Directory.Delete(path, recursive);
        }

        /// <summary>
        /// recursively clear all attributes of the files under a path.
        /// </summary>
        /// <param name="path">directory to process.</param>
        public static void ClearAttributes(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            foreach (string pathSub in Directory.GetDirectories(path))
            {
                CMyDirectory.ClearAttributes(pathSub);
            }
            foreach (string pathName in Directory.GetFiles(path))
            {
                File.SetAttributes(pathName, FileAttributes.Normal);
            }
        }
    }
}
