/*
 * Tests of the attenuator handler of a Debug library over a fresh temporary flash folder. Most
 * Facts write values through Set methods and read them back through Get methods on the same
 * library, and check that channels and setups they never touched read 0. Where a table's layout
 * matters, the Facts check file sizes in the flash folder as rows × columns × 8 bytes, or use the
 * IStoreCalFilesEx view to fill or fetch whole tables directly. The last Fact checks that
 * out-of-range arguments throw before any file is created.
 */
using System;
using System.IO;
using System.Linq;
using E7770CalFileLibrary.Interface;
using Keysight.UXM.Platform.CIU;
using Xunit;

namespace E7770CalFileLibrary.Tests
{
    public class AttenuatorInfoTests : CalibrationTestBase
    {
        /// <summary>
        /// Read from Library on every use, so it always gives the handler the library holds at that
        /// moment.
        /// </summary>
        private IProvideAttenuatorInfo Attenuator
        {
            get { return Library.AttenuatorInfo; }
        }

        /// <summary>
        /// Size in bytes of a table in the flash folder; FileInfo.Length throws
        /// FileNotFoundException if the table was never written.
        /// </summary>
        private long FileLength(string name)
        {
            return new FileInfo(Path.Combine(FlashFolder, name)).Length;
        }

        [Fact] // Job 12
        public void P1dBBackoffSetAndGetForMainAndLoAttenuators()
        {
            // The seven main attenuators get backoffs 1.5 to 7.5 in this order, which the
            // Values(7, ...) check below mirrors.
            var mainAttenuators = new[] { UpDownPowerGainControl.LO, UpDownPowerGainControl.O20_DB_H, UpDownPowerGainControl.O20_DB_L, UpDownPowerGainControl.DC,
                UpDownPowerGainControl.O14_DB_H, UpDownPowerGainControl.O14_DB_L, UpDownPowerGainControl.O10_DB_H };
            for (int i = 0; i < mainAttenuators.Length; i++)
            {
                Attenuator.P1dBBackoffSet(mainAttenuators[i], false, 1.5 + i, out msg);
            }
            // With the flag true, the two trailing values are stored; this test never reads the 99
            // back.
            Attenuator.P1dBBackoffSet(UpDownPowerGainControl.LOAtt, true, 99, out msg, 0.25, 0.5);

            Assert.Equal(Values(7, i => 1.5 + i), mainAttenuators.Select(attenuator => Attenuator.P1dBBackoffGet(attenuator, out msg)));
            // The first of the two flags selects the first trailing value (0.25), and the second
            // flag selects the second (0.5).
            Assert.Equal(0.25, Attenuator.P1dBBackoffGet(UpDownPowerGainControl.LOAtt, out msg, true, false));
            Assert.Equal(0.5, Attenuator.P1dBBackoffGet(UpDownPowerGainControl.LOAtt, out msg, false, true));
            // A control that was never set reads 0 rather than throwing.
            Assert.Equal(0, Attenuator.P1dBBackoffGet(UpDownPowerGainControl.VATT1UC_dB, out msg));
        }

        [Fact] // Job 13
        public void LoAttenuatorSettingsSetAndGetPerChannel()
        {
            // Channels 1 and 9 are the two ends of the accepted range; 0 and 10 throw in the last
            // Fact.
            Attenuator.LOAttenuatorSettingsSet(1, 1.5, 2.5, out msg);
            Attenuator.LOAttenuatorSettingsSet(9, 8.5, 9.5, out msg);

            Assert.Equal(new[] { 1.5, 2.5 }, Attenuator.LOAttenuatorSettingsGet(1, out msg));
            Assert.Equal(new[] { 8.5, 9.5 }, Attenuator.LOAttenuatorSettingsGet(9, out msg));
            // Channel 5 was never written and reads back as two zeros.
            Assert.Equal(new[] { 0.0, 0.0 }, Attenuator.LOAttenuatorSettingsGet(5, out msg));
        }

        [Fact] // Job 14
        public void DacSensitivitySetGetAllAndNearestSetting()
        {
            // DAC values 1000 to 1099 are paired in order with losses 0, -0.3, ... -29.7.
            var dacValues = Values(100, i => 1000 + i);
            var losses = Values(100, i => -0.3 * i);
            Attenuator.DACSensitivitySet(UpDownPowerGainControl.VATT3DC, dacValues, losses, out msg);

            Attenuator.DACSensitivityGetAll(UpDownPowerGainControl.VATT3DC, out var storedDacValues, out var storedLosses, out msg);
            Assert.Equal(dacValues, storedDacValues);
            Assert.Equal(losses, storedLosses);
            // The nearest loss wins: -10.1 lies 0.1 from -10.2 (pair 34) and 0.2 from -9.9 (pair
            // 33), so DAC 1034 is returned, and 0 matches pair 0 exactly.
            Assert.Equal(1034, Attenuator.DACSensitivityGet(UpDownPowerGainControl.VATT3DC, -10.1, out msg));
            Assert.Equal(1000, Attenuator.DACSensitivityGet(UpDownPowerGainControl.VATT3DC, 0, out msg));
            // 100 pairs of two 8-byte doubles give 1600 bytes.
            Assert.Equal(100 * 2 * 8, FileLength("VATT3DC_DAC_SENSITIVITY"));
        }

        [Fact] // Job 15
        public void Vatt1UCDefaultAttenuationSetAndGetPerChannelAndSystemSetup()
        {
            // Each channel keeps one value per SystemSetup, so the Andromeda value does not
            // overwrite the Propsim one.
            Attenuator.DefaultAttenuationVATT1UCSet(3, SystemSetup.Propsim, 4.5, out msg);
            Attenuator.DefaultAttenuationVATT1UCSet(3, SystemSetup.Andromeda, 6.0, out msg);

            Assert.Equal(4.5, Attenuator.DefaultAttenuationVATT1UCGet(3, SystemSetup.Propsim, out msg));
            Assert.Equal(6.0, Attenuator.DefaultAttenuationVATT1UCGet(3, SystemSetup.Andromeda, out msg));
            Assert.Equal(0, Attenuator.DefaultAttenuationVATT1UCGet(4, SystemSetup.Andromeda, out msg));
        }

        [Fact] // Job 16
        public void Vatt1UCRelativeResponseSetAndGet()
        {
            var response = Values(400, i => -0.01 * i);
            Attenuator.RelativeResponseVATT1UCSet(5, SystemSetup.Andromeda, response, out msg);

            Assert.Equal(response, Attenuator.RelativeResponseVATT1UCGet(5, SystemSetup.Andromeda, out msg));
            // The other setup of the same channel stays at zero.
            Assert.All(Attenuator.RelativeResponseVATT1UCGet(5, SystemSetup.Propsim, out msg), value => Assert.Equal(0, value));
        }

        [Fact] // Job 17
        public void UCAmpPathSetThenSweepAndPointGetWithTheFrontConnectorsOffsetAndFallback()
        {
            var response = Values(400, i => -0.5 * i);
            Attenuator.AmpPathUCSettingsSet(2, Connector.OutputConnector, 5, -2.5, out msg);
            Attenuator.AmpPathUCResponseSet(2, Connector.OutputConnector, 5, response, out msg);

            // A sweep is the step's setting followed by its 400 responses.
            Assert.Equal(new[] { -2.5 }.Concat(response), Attenuator.AmpPathUCResponseGetSweep(2, Connector.OutputConnector, 5, out msg));
            Assert.Equal(-2.5, Attenuator.AmpPathUCResponseGet(2, Connector.OutputConnector, 0, 5, out msg));
            // Index 0 is the setting, and index n from 1 on is response n - 1, so index 10 gives
            // -0.5 × 9 = -4.5; index 402 throws in the last Fact.
            Assert.Equal(-4.5, Attenuator.AmpPathUCResponseGet(2, Connector.OutputConnector, 10, 5, out msg));

            // The front connector reads the _TXRX table plus the amp path antenna offset...
            Attenuator.AmpPathUCOffsetSet(2, 0.25, out msg);
            // The 0.25 offset is added to the responses only; the leading setting stays -2.5.
            Assert.Equal(new[] { -2.5 }.Concat(response.Select(value => value + 0.25)), Attenuator.AmpPathUCResponseGetSweep(2, Connector.P1, 5, out msg));
            Assert.Equal(-4.5 + 0.25, Attenuator.AmpPathUCResponseGet(2, Connector.P1, 10, 5, out msg));

            // ...and, where the channel has no _TXRX table, the _TX table that it writes, as stored.
            Attenuator.AmpPathUCOffsetSet(3, 0.25, out msg);
            Attenuator.AmpPathUCSettingsSet(3, Connector.P1, 5, -1.0, out msg);
            Attenuator.AmpPathUCResponseSet(3, Connector.P1, 5, Values(400, i => 7), out msg);
            Assert.False(File.Exists(Path.Combine(FlashFolder, "CH3_CUSTIF_UC_AMP_PATH_RESPONSE_TXRX")));
            Assert.Equal(new[] { -1.0 }.Concat(Values(400, i => 7)), Attenuator.AmpPathUCResponseGetSweep(3, Connector.P1, 5, out msg));
            // No offset is added here: the value stays 7, not 7.25.
            Assert.Equal(7, Attenuator.AmpPathUCResponseGet(3, Connector.P1, 10, 5, out msg));
        }

        [Fact] // Job 18
        public void UCAttenPathSetThenSweepAndPointGetInV1AndLegacyLayouts()
        {
            var response = Values(400, i => i);
            // In this V1 layout the flagged settings of step s sit at s + 31. The true read of
            // step 2 therefore returns the -3.0 written at 33, and the false read returns the -1.0
            // written at 2.
            Attenuator.AttenPathUCSettingsSet(1, Connector.OutputConnector, 2, false, -1.0, out msg);
            Attenuator.AttenPathUCSettingsSet(1, Connector.OutputConnector, 2 + 31, true, -3.0, out msg);
            Attenuator.AttenPathUCResponseSet(1, Connector.OutputConnector, 2 + 31, true, response, out msg);

            Assert.Equal(new[] { -3.0 }.Concat(response), Attenuator.AttenPathUCResponseGetSweep(1, Connector.OutputConnector, 2, true, out msg));
            Assert.Equal(-1.0, Attenuator.AttenPathUCResponseGetSweep(1, Connector.OutputConnector, 2, false, out msg)[0]);
            // Index 400 is the last response, whose value is 399.
            Assert.Equal(399, Attenuator.AttenPathUCResponseGet(1, Connector.OutputConnector, 400, 2, true, out msg));
            // 401 rows (the setting plus 400 points) × 62 columns (two blocks of 31 steps, the
            // second for the flag) × 8 bytes.
            Assert.Equal(401 * 62 * 8, FileLength("CH1_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX"));

            Library.MiscInfo.SetTimestamp(20240131, out msg);
            // A format record older than the timestamp makes a new library detect Legacy. Its
            // handler places flagged steps at s + 30 and keeps 61 columns.
            Library.MiscInfo.WriteCalFileFormatVersion(20230131, out msg);
            var legacy = new CalFileLibrary();
            legacy.Initialize(LibraryType.Debug, Storage);
            legacy.DetectAndApplyCalFileFormat(LibraryType.Debug, Storage);
            legacy.AttenuatorInfo.AttenPathUCSettingsSet(2, Connector.OutputConnector, 2 + 30, true, -3.0, out msg);
            // Using channel 2 keeps this table apart from channel 1's V1 table.
            legacy.AttenuatorInfo.AttenPathUCResponseSet(2, Connector.OutputConnector, 2 + 30, true, response, out msg);

            Assert.Equal(new[] { -3.0 }.Concat(response), legacy.AttenuatorInfo.AttenPathUCResponseGetSweep(2, Connector.OutputConnector, 2, true, out msg));
            Assert.Equal(399, legacy.AttenuatorInfo.AttenPathUCResponseGet(2, Connector.OutputConnector, 400, 2, true, out msg));
            Assert.Equal(401 * 61 * 8, FileLength("CH2_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX"));
        }

        [Fact] // Job 19
        public void DCAmp1TargetPowerAndVatt2DCAndVatt3DCDefaultsSetAndGetWithDbClampedTo0To30()
        {
            Attenuator.TargetPowerAMP1DCSet(1, 12.5, 0.7, out msg);
            Attenuator.TargetPowerAMP1DCSet(4, 45, 0.9, out msg);
            Attenuator.DefaultAttenuationVATT2DCSet(2, 31.2, 1.1, out msg);
            Attenuator.DefaultAttenuationVATT3DCSet(3, -0.4, -2.2, out msg);

            Attenuator.TargetPowerAMP1DCGet(1, out double targetDB, out double targetSetting, out msg);
            // 45 is clamped to 30.
            Attenuator.TargetPowerAMP1DCGet(4, out double clampedTargetDB, out _, out msg);
            Attenuator.DefaultAttenuationVATT2DCGet(2, out double vatt2DB, out double vatt2Setting, out msg);
            Attenuator.DefaultAttenuationVATT3DCGet(3, out double vatt3DB, out double vatt3Setting, out msg);

            // 31.2 becomes 30 and -0.4 becomes 0, while the settings 1.1 and -2.2 are kept as
            // given, so only the dB values are clamped.
            Assert.Equal((12.5, 0.7, 30.0), (targetDB, targetSetting, clampedTargetDB));
            Assert.Equal((30.0, 1.1), (vatt2DB, vatt2Setting));
            Assert.Equal((0.0, -2.2), (vatt3DB, vatt3Setting));
        }

        [Fact] // Job 20
        public void DCAttenPathSettingsAndResponseSetByStepsOrByColumn()
        {
            // The step overload addresses steps 1, 2 and 3, which land in column 6 of the table.
            Attenuator.AttenPathDCSettingsSet(5, 1, 2, 3, 0.1, 0.2, 0.3, Connector.OutputConnector, out msg);
            Attenuator.AttenPathDCResponseSet(5, 1, 2, 3, Values(400, i => -i), Connector.OutputConnector, out msg);
            Attenuator.AttenPathDCSettingsSet(5, 7, -0.7, 0.7, 0, Connector.RFInput, out msg);
            Attenuator.AttenPathDCResponseSet(5, 7, Values(400, i => i), Connector.RFInput, out msg);

            var tables = (IStoreCalFilesEx)Attenuator;
            // Each column holds three settings rows followed by 400 response rows; the
            // OutputConnector writes landed in the _TXRX table.
            Assert.Equal(new[] { 0.1, 0.2, 0.3 }.Concat(Values(400, i => -i)), tables.FetchCalFile("CH5_CUSTIF_DC_ATTEN_RESPONSE_TXRX").Select(row => row[6]));
            // Column 7, written with RFInput, is in the base table instead.
            Assert.Equal(new[] { -0.7, 0.7, 0 }.Concat(Values(400, i => i)), tables.FetchCalFile("CH5_CUSTIF_DC_ATTEN_RESPONSE").Select(row => row[7]));
        }

        [Fact] // Job 21
        public void DCAttenPathPointAndSweepGetsFallBackToTheBaseTableAndAddTheFrontOffset()
        {
            var tables = (IStoreCalFilesEx)Attenuator;
            // Each value encodes its place as 1000 × row + column, in 403 rows by 91 columns.
            tables.FillCalFile("CH6_CUSTIF_DC_ATTEN_RESPONSE", Table(403, 91, (row, column) => 1000 * row + column));

            // No _TXRX table yet: every read falls back to the base table. Index 10 is row 12.
            Assert.Equal(12006, Attenuator.AttenPathDCResponseGet(6, 10, 1, 2, 3, Connector.OutputConnector, out msg));
            Assert.Equal(12040, Attenuator.AttenPathDCResponseGet(6, 10, 40, Connector.OutputConnector, out msg));
            // The attenuation sweep takes a row number directly: row 12 is the row that frequency
            // index 10 reaches.
            Assert.Equal(Values(91, column => 12000 + column), Attenuator.AttenPathDCResponseGetAttenuationSweep(6, 12, Connector.OutputConnector, out msg));
            // The frequency sweep returns all 403 rows of column 40, including the three settings
            // rows.
            Assert.Equal(Values(403, row => 1000 * row + 40), Attenuator.AttenPathDCResponseGetFrequencySweep(6, 40, Connector.OutputConnector, out msg));

            tables.FillCalFile("CH6_CUSTIF_DC_ATTEN_RESPONSE_TXRX", Table(403, 91, (row, column) => -(1000 * row + column)));
            Attenuator.AttenPathDCOffsetSet(6, 0.5, out msg);

            // Once a _TXRX table exists, OutputConnector reads come from it with no offset.
            Assert.Equal(-12040, Attenuator.AttenPathDCResponseGet(6, 10, 40, Connector.OutputConnector, out msg));
            // RFInput also reads the _TXRX table and adds the 0.5 offset, even though an RFInput
            // write in Job 20 went to the base table.
            Assert.Equal(-12006 + 0.5, Attenuator.AttenPathDCResponseGet(6, 10, 1, 2, 3, Connector.RFInput, out msg));
            Assert.Equal(-12040 + 0.5, Attenuator.AttenPathDCResponseGet(6, 10, 40, Connector.RFInput, out msg));
            Assert.Equal(Values(91, column => -(12000 + column) + 0.5), Attenuator.AttenPathDCResponseGetAttenuationSweep(6, 12, Connector.RFInput, out msg));
            // In the frequency sweep, the offset skips rows 0 to 2, which are the settings rows.
            Assert.Equal(Values(403, row => -(1000 * row + 40) + (row < 3 ? 0 : 0.5)), Attenuator.AttenPathDCResponseGetFrequencySweep(6, 40, Connector.RFInput, out msg));
        }

        [Fact] // Job 22
        public void AntennaOffsetsSetAndGet()
        {
            // The three offsets are stored separately per channel; channel 8 was never set and
            // reads 0.
            Attenuator.AttenPathUCOffsetSet(7, 1.25, out msg);
            Attenuator.AmpPathUCOffsetSet(7, -0.75, out msg);
            Attenuator.AttenPathDCOffsetSet(7, 0.5, out msg);

            Assert.Equal(1.25, Attenuator.AttenPathUCOffsetGet(7, out msg));
            Assert.Equal(-0.75, Attenuator.AmpPathUCOffsetGet(7, out msg));
            Assert.Equal(0.5, Attenuator.AttenPathDCOffsetGet(7, out msg));
            Assert.Equal(0, Attenuator.AttenPathUCOffsetGet(8, out msg));
        }

        [Fact]
        public void ChannelStepSettingAndIndexOutsideTheirRangesThrow()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.LOAttenuatorSettingsSet(0, 1, 2, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.DefaultAttenuationVATT1UCGet(10, SystemSetup.Propsim, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.AmpPathUCSettingsSet(1, Connector.OutputConnector, 31, 0, out msg));
            // 402 is one past the setting plus 400 points.
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.AmpPathUCResponseGet(1, Connector.OutputConnector, 402, 0, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.AttenPathUCResponseGetSweep(1, Connector.OutputConnector, 31, true, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.DACSensitivityGet(UpDownPowerGainControl.VATT2UC, -30.5, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.AttenPathDCSettingsSet(1, -1, 0, 0, 0, 0, 0, Connector.OutputConnector, out msg));
            // 5.1 is above the range that the DC settings accept.
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.AttenPathDCSettingsSet(1, 0, 5.1, 0, 0, Connector.OutputConnector, out msg));
            // DC response indices start at 1 (index 1 is row 3), so 0 throws, and so does 401,
            // which would be row 403.
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.AttenPathDCResponseGet(1, 0, 0, Connector.OutputConnector, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.AttenPathDCResponseGet(1, 401, 0, 0, 0, Connector.OutputConnector, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.AttenPathDCResponseGetAttenuationSweep(1, 405, Connector.OutputConnector, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Attenuator.AttenPathDCResponseGetFrequencySweep(1, 93, Connector.OutputConnector, out msg));
            // No file exists afterwards, so each of these checks throws before anything is
            // written.
            Assert.Empty(Directory.Exists(FlashFolder) ? Directory.GetFiles(FlashFolder) : new string[0]);
        }
    }
}
