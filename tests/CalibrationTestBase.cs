using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using E7770CalFileLibrary;
using E7770CalFileLibrary.ErrorQueue;
using E7770CalFileLibrary.Interface;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.UXM.Platform.CIU;

namespace E7770CalFileLibrary.Tests
{
    /// <summary>
    /// Each test gets a library initialized over stand-in storage whose flash is a fresh temporary
    /// folder, removed afterwards.
    /// </summary>
    public abstract class CalibrationTestBase : IDisposable
    {
        /// <summary>
        /// This is only a path: the storage creates the folder on its first write, so a test that
        /// writes nothing leaves no folder.
        /// </summary>
        protected readonly string FlashFolder = Path.Combine(Path.GetTempPath(), "e7770-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly FolderChannelCalibration Storage;
        protected readonly CalFileLibrary Library = new CalFileLibrary();
        /// <summary>
        /// Every call's out target is this one field, and each call overwrites it.
        /// </summary>
        protected IInternalMessage msg;

        /// <summary>
        /// The default is Debug, which Handlers and the Ex casts in the tests depend on.
        /// </summary>
        protected CalibrationTestBase(LibraryType libraryType = LibraryType.Debug)
        {
            Storage = new FolderChannelCalibration(FlashFolder, Channel.A);
            Library.Initialize(libraryType, Storage);
        }

        public virtual void Dispose()
        {
            // This check covers tests that never wrote a file.
            if (Directory.Exists(FlashFolder))
            {
                Directory.Delete(FlashFolder, true);
            }
        }

        protected IEnumerable<IStoreCalFilesEx> Handlers
        {
            // Cast runs lazily and throws InvalidCastException at the first handler that is not
            // IStoreCalFilesEx, as happens under Production.
            get { return new IStoreCalFiles[] { Library.AttenuatorInfo, Library.FrequencyInfo, Library.PowerInfo, Library.MiscInfo }.Cast<IStoreCalFilesEx>(); }
        }

        protected static double Today
        {
            get { return Timestamp(DateTime.Today); }
        }

        /// <summary>A date as the yyyyMMdd double the calibration tables hold.</summary>
        protected static double Timestamp(DateTime date)
        {
            return double.Parse(date.ToString("yyyyMMdd"));
        }

        /// <summary>Every table zero-filled, then the timestamp and the V1 format record of the given date.</summary>
        protected void WriteZeroCalibration(double timestamp)
        {
            foreach (var handler in Handlers)
            {
                // Zero-filling comes first so that it does not overwrite the timestamp and format
                // record written next.
                handler.InitAllFilesToZero();
            }
            Library.MiscInfo.SetTimestamp(timestamp, out msg);
            Library.MiscInfo.WriteCalFileFormatVersion(timestamp, out msg);
        }

        protected static List<double> Values(int count, Func<int, double> value)
        {
            return Enumerable.Range(0, count).Select(value).ToList();
        }

        protected static List<List<double>> Table(int rows, int columns, Func<int, int, double> value)
        {
            // Each row is its own list of columns; Table(403, 91, ...) gives 403 lists of 91
            // values.
            return Enumerable.Range(0, rows).Select(row => Values(columns, column => value(row, column))).ToList();
        }
    }
}
