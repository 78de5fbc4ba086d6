using System.Collections.Generic;
using E7770CalFileLibrary.Interface;
using Keysight.UXM.Platform.CIU;

namespace E7770CalFileLibrary
{
    /// <summary>
    /// The class inherits from MiscInfo Class buy accomplishes updating the underlying read and write in CalFile instances.
    /// For details pertaining to the operations in this class, see parent MiscInfo Class.
    /// </summary>
    internal sealed class MiscInfoEx : MiscInfo, IStoreCalFilesEx
    {
        /// <summary>
        /// The call merely feeds arguements into the inherited base class.
        /// </summary>

        public MiscInfoEx(ICIUChannelCalibration calibrationStorage, bool enableLocalStorage, string localStoragePath, CalFileLibrary parent) : base(calibrationStorage, enableLocalStorage, localStoragePath, parent) { }

        /// <summary>
        /// Send data into calFileName instance of CalFile class. The stated data must be the same size and have the same dimensions as the CalFile.
        /// Does not verify right now.
        /// </summary>
        /// <param name="calFileName"></param>
        /// <param name="data"></param>
        public void FillCalFile(string calFileName, List<List<double>> data)
        {
            // An unknown name leaves calFile null and passes that null on to SetFullCalFile.
            CalFile calFile = GetCalFile(calFileName);
            SetFullCalFile(calFile, data);
        }

        /// <summary>
        /// No verification. Must match CalFile sizes.
        /// </summary>
        /// <param name="calFileName"></param>
        /// <param name="fileAsBytes"></param>
        public void FillCalFileFromBytes(string calFileName, byte[] fileAsBytes)
        {
            // The byte length is not checked and has to match the file's dimensions.
            CalFile calFile = GetCalFile(calFileName);
            SetFullCalFile(calFile, fileAsBytes);
        }

        /// <summary>
        /// Reads the named file as nested lists of doubles.
        /// </summary>
        public List<List<double>> FetchCalFile(string calFileName)
        {
            CalFile calFile = GetCalFile(calFileName);
            return GetFullCalFile(calFile);
        }

        /// <summary>
        /// Covers all three misc files, including the format-revision record.
        /// </summary>
        public void InitAllFilesToZero()
        {
            foreach (CalFile file in CalFiles)
            {
                CreateZeroPaddedFile(file);
            }
        }

        /// <summary>
        /// An unknown name passes null on to CreateZeroPaddedFile.
        /// </summary>
        public void AddZeroPaddedFile(string fileName)
        {
            CalFile file = GetCalFile(fileName);
            CreateZeroPaddedFile(file);
        }
    }
}
