using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.PWF.Defs
{
    public static class Helpers
    {
        /// <summary>
        /// True for the states in which the file is being sent and may not be changed
        /// </summary>
        public static bool IsLockingFile(InternalState state)
        {
            return state == InternalState.Sent;
        }
    }

    public static class HelperEnums
    {
        /// <summary>
        /// True for the task types that work on the drive's files
        /// </summary>
        public static bool IsSDTask(TypeTask type)
        {
            return type == TypeTask.UploadFile || type == TypeTask.DownloadFile;
        }
    }

    public static class NetworkTools
    {
        public static void TraceError(Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }

    /// <summary>
    /// Process-wide cache of values with a lifetime in seconds
    /// </summary>
    public static class CacheObject
    {
        private static readonly MemoryCache cache = new MemoryCache("Sage.PL.PWF");

        public static object Get(string key)
        {
            return cache.Get(key);
        }

        public static void Set(object value, string key, int seconds)
        {
            cache.Set(key, value, DateTimeOffset.Now.AddSeconds(seconds));
        }

        public static void ClearCache()
        {
            foreach (var key in cache.Select(x => x.Key).ToList())
                cache.Remove(key);
        }
    }
}
