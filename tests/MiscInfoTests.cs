/*
 * Tests the misc handler's timestamp, calibration temperatures and format version record. Each
 * value is checked through its getter; the timestamp and the format record are also checked
 * through the files the library writes into FlashFolder.
 */
using System.IO;
using E7770CalFileLibrary.Interface;
using Xunit;

namespace E7770CalFileLibrary.Tests
{
    public class MiscInfoTests : CalibrationTestBase
    {
        private IProvideMiscInfo Misc
        {
            get { return Library.MiscInfo; }
        }

        [Fact] // Job 28
        public void CalibrationTimestampSetAndGet()
        {
            Misc.SetTimestamp(20241224, out msg);

            Assert.Equal(20241224, Misc.GetTimestamp(out msg));
            // CAL_TIMESTAMP holds the timestamp as a double, read back from its first 8 bytes.
            Assert.Equal(20241224, System.BitConverter.ToDouble(File.ReadAllBytes(Path.Combine(FlashFolder, "CAL_TIMESTAMP")), 0));
        }

        [Fact] // Job 29
        public void CalibrationTemperaturesAndTimeIndexSetAndGet()
        {
            Misc.SetCalTemperatureTimeIndex(17, out msg);
            // The bool picks a row: true is row 1 and false is the last row, as the reads below
            // show.
            Misc.SetCalTemperature(true, 21.5, out msg);
            Misc.SetCalTemperature(false, 23.25, out msg);
            Misc.SetCalTemperature(5, 22.0, out msg);

            Assert.Equal(17, Misc.GetCalTemperatureTimeIndex(out msg));
            Assert.Equal(21.5, Misc.GetCalTemperature(true, out msg));
            // Reading row 1 gives the value written with true.
            Assert.Equal(21.5, Misc.GetCalTemperature(1, out msg));
            Assert.Equal(22.0, Misc.GetCalTemperature(5, out msg));
            Assert.Equal(23.25, Misc.GetCalTemperature(false, out msg));

            // Rows past 239 land on the last row; a negative row writes nothing and says so.
            Misc.SetCalTemperature(300, 30.0, out msg);
            // Row 300 lands on the last row, so the false read now gives 30.
            Assert.Equal(30.0, Misc.GetCalTemperature(false, out msg));
            Misc.SetCalTemperature(-1, 40.0, out msg);
            Assert.NotNull(msg);
            // The rejected write leaves the time index set earlier untouched.
            Assert.Equal(17, Misc.GetCalTemperatureTimeIndex(out msg));
        }

        [Fact] // Job 30
        public void FormatVersionRecordWriteAndRead()
        {
            Misc.GetCalFileFormatVersion(out var version, out double date, out msg);
            // With no format record, the version is Unknown, the date is 0 and no message is
            // returned.
            Assert.Equal((CalFileFormatVersion.Unknown, 0.0), (version, date));
            Assert.Null(msg);

            Misc.WriteCalFileFormatVersion(20240131, out msg);
            Misc.GetCalFileFormatVersion(out version, out date, out msg);
            Assert.Equal((CalFileFormatVersion.V1, 20240131.0), (version, date));
            // Writing the record produces an 80-byte CAL_FORMAT_REV file.
            Assert.Equal(80, new FileInfo(Path.Combine(FlashFolder, "CAL_FORMAT_REV")).Length);

            ((IStoreCalFilesEx)Misc).AddZeroPaddedFile("CAL_FORMAT_REV");
            Misc.GetCalFileFormatVersion(out version, out date, out msg);
            Assert.Equal(CalFileFormatVersion.Unknown, version);
            Assert.Contains("magic value mismatch", msg.InternalExceptionType);
        }
    }
}
