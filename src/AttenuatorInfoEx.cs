using E7770CalFileLibrary.Interface;
using System.Collections.Generic;

namespace E7770CalFileLibrary
{
    /// <summary>
    /// Adds whole-table fill, fetch and zero-initialise operations on top of the table layout and
    /// lookups inherited from AttenuatorInfoV1.
    /// </summary>
    internal sealed class AttenuatorInfoEx : AttenuatorInfoV1, IStoreCalFilesEx
    {
        #region Public Methods

        /// <summary>
        /// Constructor for Attenuator Cal File Info.
        /// </summary>
        /// <param name="calibrationStorage">CIU Channel Calibration.</param>
        /// <param name="enableLocalStorage">Enable Local File Storage.</param>
        /// <param name="localStoragePath">Local File Path.</param>
        /// <param name="parent">CalFileLibrary Instance.</param>
        public AttenuatorInfoEx(Keysight.UXM.Platform.CIU.ICIUChannelCalibration calibrationStorage,
            bool enableLocalStorage, string localStoragePath, CalFileLibrary parent) : base(calibrationStorage, enableLocalStorage, localStoragePath, parent)
        {
        }

        /// <summary>
        /// Fill file with data as list of list of double.
        /// </summary>
        /// <param name="calFileName">Cal File Name.</param>
        /// <param name="data">Cal File Data as list of list of double.</param>
        public void FillCalFile(string calFileName, List<List<double>> data)
        {
            // The table is looked up by name first, so the write uses the row and column counts
            // declared for that table.
            CalFile file = GetCalFile(calFileName);
            SetFullCalFile(file, data);
        }

        /// <summary>
        /// Fill file with bytes.
        /// </summary>
        /// <param name="calFileName">Cal File Name.</param>
        /// <param name="fileAsBytes">Cal File Data as bytes.</param>
        public void FillCalFileFromBytes(string calFileName, byte[] fileAsBytes)
        {
            // Same lookup as FillCalFile, but the raw bytes are handed to SetFullCalFile without
            // conversion to doubles here.
            CalFile file = GetCalFile(calFileName);
            SetFullCalFile(file, fileAsBytes);
        }

        /// <summary>
        /// Fetch specified Cal File.
        /// </summary>
        /// <param name="calFileName">Cal File Name.</param>
        /// <returns>Cal File as list of list of double.</returns>
        public List<List<double>> FetchCalFile(string calFileName)
        {
            // Returns the whole table, rows outer and columns inner as declared in CalFiles.
            CalFile file = GetCalFile(calFileName);
            return GetFullCalFile(file);
        }

        /// <summary>
        /// Writes a zero-filled table for every entry in CalFiles, in list order; with an empty
        /// list nothing is written.
        /// </summary>
        public void InitAllFilesToZero()
        {
            foreach (var calfile in CalFiles)
            {
                this.CreateZeroPaddedFile(calfile);
            }
        }

        /// <summary>
        /// Zero-fills a single table chosen by name, using the dimensions from its CalFile entry.
        /// </summary>
        public void AddZeroPaddedFile(string fileName)
        {
            CalFile file = this.GetCalFile(fileName);
            this.CreateZeroPaddedFile(file);
        }
        #endregion
    }
}
