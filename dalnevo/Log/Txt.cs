/*
 * Appends timestamped lines to one text log per day under the site's App_Data/log folder. It works
 * only where a current request exists, because the folder comes from Server.MapPath.
 */
using System;
using System.IO;
using System.Web;

namespace Log
{
    public static class Txt
    {
        /// <summary>
        /// One lock for the whole process, so concurrent appends to the same file don't interleave.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>Appends a dated line to App_Data/log/yyyyMMdd.txt, one request at a time.</summary>
        public static void add(string line)
        {
            // Creating the folder does nothing when it already exists.
            string folder = HttpContext.Current.Server.MapPath("/App_Data/log/");
            Directory.CreateDirectory(folder);
            lock (locker) File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
        }
    }
}
