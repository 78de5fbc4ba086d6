using System.Collections.Generic;
using System.Linq;
using E7770CalFileLibrary.Compensation;
using E7770CalFileLibrary.Interface;
using Keysight.UXM.Platform.CIU;
using Xunit;

namespace E7770CalFileLibrary.Tests
{
    public class CompensationTests : CalibrationTestBase
    {
        // Channel 4 is the 8400 MHz centre; with an IF of 100 MHz the actual IF is 100 MHz, which
        // is flatness point 1 of the points written below.
        private const int ChannelIndex = 4;
        private const uint FrequencyMHz = 8400;

        private StandInDUTIFChannel DutIFChannel
        {
            get { return new StandInDUTIFChannel(Storage, "TESTS", 100); }
        }

        private void WriteChannelCalibration()
        {
            WriteZeroCalibration(Today);
            Library.FrequencyInfo.FlatnessFreqIndexSet(ChannelIndex, true, Values(400, i => 100 + 5.0 * i), out msg);
        }

        private static List<List<double>> Table(int rows, int columns, System.Func<int, int, double> value)
        {
            return Enumerable.Range(0, rows).Select(row => Values(columns, column => value(row, column))).ToList();
        }

        [Fact] // Job 32
        public void DCCompensationGivesRfPowerCableAlignmentDacSettingsAndResponses()
        {
            WriteChannelCalibration();
            // Rows 0-2 hold the three VATT settings of a column, the rows below its response.
            ((IStoreCalFilesEx)Library.AttenuatorInfo).FillCalFile("CH4_CUSTIF_DC_ATTEN_RESPONSE_TXRX",
                Table(403, 91, (row, column) => row < 3 ? 0.01 * (row + 1) * column : -column));
            ((IStoreCalFilesEx)Library.PowerInfo).FillCalFile("CUSTIF_DOWNCONVERTER_REFERENCE",
                Table(9, 800, (row, column) => row == ChannelIndex - 1 && column == 0 ? 42 : row == ChannelIndex - 1 && column == 400 ? -3 : 0));
            Library.AttenuatorInfo.AttenPathDCOffsetSet(ChannelIndex, 0.5, out msg);

            // A required gain of -20 - (-60) = 40 dB picks the column whose response is -40.
            var result = new E7770DCCompensatorResult(new E7770DCCompensatorConfig(DutIFChannel, LibraryType.Debug, FrequencyMHz, Connector.OutputConnector, -60));
            var settings = result.hwSettings.DcHwSettings;

            Assert.Equal(5 - 12, result.RfPower);
            Assert.Equal((42.0, -3.0), (result.CableAlignmentTarget, result.CableAlignmentPathGain));
            Assert.Equal(new[] { 0.01 * 40, 0.02 * 40, 0.03 * 40 }, new[] { settings.VATT1DC_DAC.val, settings.VATT2DC_DAC.val, settings.VATT3DC_DAC.val });
            Assert.Equal(-20, settings.DCAttenPathResponse.val);
            Assert.Equal(-20.5, settings.DCAttenPathResponse_FrontPanel.val);
        }
    }
}
