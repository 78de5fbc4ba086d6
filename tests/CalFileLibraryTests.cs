using System;
using System.IO;
using Xunit;

namespace E7770CalFileLibrary.Tests
{
    public class CalFileLibraryTests : CalibrationTestBase
    {
        [Fact] // Job 6
        public void IsCalibrationValidAnswersByFileCountAndTimestampAge()
        {
            Assert.False(Library.IsCalibrationValid(1, out string message));
            Assert.Equal("Insufficient number of calibration files found.", message);

            WriteZeroCalibration(0);
            Assert.True(Library.IsCalibrationValid(1, out message));
            Assert.Equal("Warning: Calibration has expired or timestamp file missing.", message);

            File.Delete(Path.Combine(FlashFolder, "CAL_TIMESTAMP"));
            Assert.True(Library.IsCalibrationValid(1, out message));
            Assert.Equal("Warning: Calibration has expired or timestamp file missing.", message);

            Library.MiscInfo.SetTimestamp(Timestamp(DateTime.Today.AddDays(-367)), out msg);
            Assert.True(Library.IsCalibrationValid(1, out message));
            Assert.Equal("Warning: Calibration has expired or timestamp file missing.", message);

            Library.MiscInfo.SetTimestamp(Timestamp(DateTime.Today.AddDays(-340)), out msg);
            Assert.True(Library.IsCalibrationValid(1, out message));
            Assert.Equal("Warning: Calibration will expire in a month.", message);

            Library.MiscInfo.SetTimestamp(Timestamp(DateTime.Today.AddDays(-10)), out msg);
            Assert.True(Library.IsCalibrationValid(1, out message));
            Assert.Equal("Calibration valid.", message);
        }

        private static double Timestamp(DateTime date)
        {
            return double.Parse(date.ToString("yyyyMMdd"));
        }
    }
}
