using System;
using System.Collections.Generic;

namespace E7770CalFileLibrary.Interface
{
    /// <summary>
    /// Need this interface to be able to just get all the cal files for a specific set of keys
    /// </summary>
    public interface IStoreCalFiles : IDisposable
    {
        /// <summary>
        /// Base contract shared by every provider interface; it is IDisposable, so callers own and
        /// dispose instances.
        /// </summary>
        List<CalFile> GetAllCalFiles();
        List<string> GetAllCalFileNames();
        CalFile GetCalFile(string name);
        /// <summary>
        /// Copies local files to the unit's flash; ReadAllFilesFromFlash copies the other way into
        /// localPath.
        /// </summary>
        void WriteLocalFilesToFlash();
        void ReadAllFilesFromFlash(string localPath);
    }
}
