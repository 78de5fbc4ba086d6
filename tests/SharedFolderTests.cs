/*
 * Tests the library paths that use fixed folders: loading calibration from flash into a serial's
 * PC folder under CommonApplicationData, and writing tables from local storage to flash. A second
 * CalFileLibrary with local storage enabled shares the test's Storage, so what it writes locally
 * can reach the flash that the base Library reads. Each test instance gets a fresh GUID serial.
 * Dispose deletes the local files of all four handlers and every folder for that serial and for
 * V2, then lets the base class clean up.
 */
using System;
using System.IO;
using System.Linq;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.UXM.Platform.CIU;
using Xunit;

namespace E7770CalFileLibrary.Tests
{
    /// <summary>
    /// The library's local-storage folder and a serial's PC folder are fixed by the library, so the
    /// tests that use them sit in this one class, which xunit runs one test at a time; each removes
    /// what it writes there.
    /// </summary>
    public class SharedFolderTests : CalibrationTestBase
    {
        /// <summary>
        /// The machine-wide data folder under which each serial's calibration folders are kept.
        /// </summary>
        private static readonly string CommonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// Unique per test instance, so a serial folder left behind never matches the next test's.
        /// </summary>
        private readonly string serial = "TESTS-" + Guid.NewGuid().ToString("N");
        private readonly CalFileLibrary localLibrary = new CalFileLibrary();

        /// <summary>
        /// The Path.Combine form of a serial's ChannelA folder, which the assertions read.
        /// </summary>
        private string PCChannelFolder(string serial)
        {
            return Path.Combine(CommonData, "Keysight", "S9100A", serial, "Calibration", "ChannelA");
        }

        private string[] LocalFiles
        {
            // Full local-storage paths of every table name from all four handlers, whether or not
            // the file was written.
            get { return localLibrary.AttenuatorInfo.GetAllCalFileNames().Concat(localLibrary.FrequencyInfo.GetAllCalFileNames())
                .Concat(localLibrary.PowerInfo.GetAllCalFileNames()).Concat(localLibrary.MiscInfo.GetAllCalFileNames())
                .Select(name => localLibrary.LocalStoragePath + Path.DirectorySeparatorChar + name).ToArray(); }
        }

        public SharedFolderTests()
        {
            // Local storage makes this library's setters write under LocalStoragePath; the
            // round-trip test shows FlashFolder still absent after them.
            localLibrary.Initialize(LibraryType.Debug, Storage, enableLocalStorage: true);
        }

        public override void Dispose()
        {
            foreach (string file in LocalFiles)
            {
                File.Delete(file);
            }
            foreach (string name in new[] { serial, "V2" })
            {
                // The library names its own folders with backslashes, which Linux keeps in the name.
                string root = CommonData + @"\Keysight\S9100A\" + name + @"\Calibration";
                foreach (string folder in new[] { root + @"\ChannelA", root + @"\ChannelB", root })
                {
                    if (Directory.Exists(folder)) Directory.Delete(folder, true);
                }
                // The Path.Combine form of the serial folder, removed as well.
                string copy = Path.Combine(CommonData, "Keysight", "S9100A", name);
                if (Directory.Exists(copy)) Directory.Delete(copy, true);
            }
            base.Dispose();
        }

        [Fact] // Job 4
        public void LoadCalibrationFromFlashCopiesTablesToTheSerialsFolderAndReadsThem()
        {
            WriteZeroCalibration(Today);
            Library.PowerInfo.LoPowerSet(3, 12.5, out msg);

            Library.LoadCalibrationFromFlash(Channel.A, serial);

            // The copy holds 86 tables, and CUSTIF_UC_OFFSET_TXFRONT is not among them.
            Assert.Equal(86, Directory.GetFiles(PCChannelFolder(serial)).Length);
            Assert.False(File.Exists(Path.Combine(PCChannelFolder(serial), "CUSTIF_UC_OFFSET_TXFRONT")));
            // Deleting the flash file before reading shows LoPowerGet now reads the PC copy.
            File.Delete(Path.Combine(FlashFolder, "CUSTIF_LO_POWER"));
            Assert.Equal(12.5, Library.PowerInfo.LoPowerGet(3, out msg));
            Assert.Equal(Today, Library.MiscInfo.GetTimestamp(out msg));
        }

        [Fact] // Job 4: a PC timestamp too short for a double, or not a date, is unknown
        public void LoadCalibrationFromFlashCopiesWhenThePCTimestampIsUnreadable()
        {
            WriteZeroCalibration(Today);
            // Built with backslashes, like the library's own folder names, so the timestamp sits
            // where the load looks for it.
            string pcFolder = CommonData + @"\Keysight\S9100A\" + serial + @"\Calibration\ChannelA";
            Directory.CreateDirectory(pcFolder);

            // Four bytes cannot hold a double, and 1.5 is a double that is not a date; in both
            // cases the flash tables are still copied.
            foreach (byte[] pcTimestamp in new[] { new byte[4], BitConverter.GetBytes(1.5) })
            {
                File.WriteAllBytes(Path.Combine(pcFolder, "CAL_TIMESTAMP"), pcTimestamp);
                Library.LoadCalibrationFromFlash(Channel.A, serial);

                Assert.Equal(86, Directory.GetFiles(PCChannelFolder(serial)).Length);
                // Removing the folder on each pass makes the second count prove a fresh copy.
                Directory.Delete(PCChannelFolder(serial), true);
            }
        }

        [Fact] // Job 4: serials V2, V2.1 and V3 skip flash
        public void LoadCalibrationFromFlashForSpecialSerialsOnlyMovesToThePCLocation()
        {
            WriteZeroCalibration(Today);

            Library.LoadCalibrationFromFlash(Channel.A, "V2");

            // No PC folder is made, and the timestamp read throws although flash holds a
            // timestamp, so reads no longer come from flash.
            Assert.False(Directory.Exists(PCChannelFolder("V2")));
            Assert.Throws<CIUException>(() => Library.MiscInfo.GetTimestamp(out msg));
        }

        [Fact] // Job 5
        public void LocalStorageRoundTripsThroughWriteAllLocalFilesToFlash()
        {
            localLibrary.MiscInfo.SetTimestamp(20240131, out msg);
            localLibrary.PowerInfo.LoPowerSet(1, -3.5, out msg);
            localLibrary.AttenuatorInfo.LOAttenuatorSettingsSet(2, 1, 2, out msg);
            localLibrary.FrequencyInfo.ChannelDefinitionSet(3, true, 9000, 8000, 8800, out msg);
            // Nothing has reached flash yet, yet the local library reads its own value back.
            Assert.False(Directory.Exists(FlashFolder));
            Assert.Equal(20240131, localLibrary.MiscInfo.GetTimestamp(out msg));

            localLibrary.WriteAllLocalFilesToFlash();

            // After the write, the base Library reads each handler's value from flash.
            Assert.Equal(20240131, Library.MiscInfo.GetTimestamp(out msg));
            Assert.Equal(-3.5, Library.PowerInfo.LoPowerGet(1, out msg));
            Assert.Equal(new[] { 1.0, 2.0 }, Library.AttenuatorInfo.LOAttenuatorSettingsGet(2, out msg));
            Assert.Equal(9000, Library.FrequencyInfo.ChannelDefLOGet(3, true, out msg));
        }

        [Fact] // Job 10
        public void OneHandlerWritesItsLocalFilesToFlashAndReadsAllItsFilesFromFlash()
        {
            localLibrary.PowerInfo.LoPowerSet(1, -3.5, out msg);
            localLibrary.MiscInfo.SetTimestamp(20240131, out msg);

            // Only the power handler's local file goes to flash; the timestamp written through
            // MiscInfo stays local.
            localLibrary.PowerInfo.WriteLocalFilesToFlash();

            Assert.Equal(new[] { "CUSTIF_LO_POWER" }, Directory.GetFiles(FlashFolder).Select(Path.GetFileName));

            WriteZeroCalibration(Today);
            string copyFolder = Path.Combine(FlashFolder, "copy");
            // Each handler copies its own flash tables into copyFolder, 74 from the attenuator
            // handler and 5 from the power handler, and CUSTIF_DC_OFFSET_RXFRONT is not among
            // them.
            Library.AttenuatorInfo.ReadAllFilesFromFlash(copyFolder);
            Library.PowerInfo.ReadAllFilesFromFlash(copyFolder);

            var copied = Directory.GetFiles(copyFolder).Select(Path.GetFileName).ToList();
            Assert.Equal(74 + 5, copied.Count);
            Assert.DoesNotContain("CUSTIF_DC_OFFSET_RXFRONT", copied);
            // The copied LO power table matches the flash file byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(FlashFolder, "CUSTIF_LO_POWER")), File.ReadAllBytes(Path.Combine(copyFolder, "CUSTIF_LO_POWER")));
        }
    }
}
