/*
 * Writes calibration tables for channel 4 through the library's handlers, then builds upconverter
 * and downconverter compensator results at 8400 MHz. It checks the IF or RF power, cable alignment
 * values, path choice and attenuator settings those results report. WriteChannelCalibration lays
 * down the shared base: zeroed tables, flatness points and the cable alignment row.
 * WriteUCCalibration adds the UC path tables on top and can mark the format as legacy, so each
 * test writes its tables before it builds a result. Two further tests use reflection to check that
 * _Override properties win over computed values, and that clearing hardware settings unsets their
 * flags but keeps their values.
 */
using System;
using System.Linq;
using System.Reflection;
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

        /// <summary>
        /// Built afresh on every read, over the test's Storage with the name TESTS and an IF of 100
        /// MHz.
        /// </summary>
        private StandInDUTIFChannel DutIFChannel
        {
            get { return new StandInDUTIFChannel(Storage, "TESTS", 100); }
        }

        /// <summary>
        /// The attenuator handler seen as IStoreCalFilesEx, which gives the raw fill methods used
        /// to write the UC and DC tables by name.
        /// </summary>
        private IStoreCalFilesEx AttenuatorTables
        {
            get { return (IStoreCalFilesEx)Library.AttenuatorInfo; }
        }

        /// <summary>
        /// Writes the base every compensation test needs: zeroed tables dated Today, then channel
        /// 4's flatness points and cable alignment row. That row is row 3, since channels count
        /// from 1, and its 800 columns hold 400 readings then 400 gains, so point 1's reading is
        /// column 0 and its gain is column 400.
        /// </summary>
        private void WriteChannelCalibration()
        {
            WriteZeroCalibration(Today);
            // The 400 values fill every flatness index from 1 to 400, and index 1 holds 100 MHz
            // because i starts at 0.
            Library.FrequencyInfo.FlatnessFreqIndexSet(ChannelIndex, true, Values(400, i => 100 + 5.0 * i), out msg);
            // Cable alignment reading 42 and gain -3 at index 1 of the channel.
            ((IStoreCalFilesEx)Library.PowerInfo).FillCalFile("CUSTIF_DOWNCONVERTER_REFERENCE",
                Table(9, 800, (row, column) => row != ChannelIndex - 1 ? 0 : column == 0 ? 42 : column == 400 ? -3 : 0));
        }

        /// <summary>
        /// IF power 2 - 12 = -10 dB. Amp path step s: DAC -4.5 + 0.1 s, response -s dB. Atten path
        /// column c (62 columns in V1, 61 in Legacy): DAC -0.1 c, response c dB.
        /// </summary>
        private void WriteUCCalibration(bool legacy)
        {
            WriteChannelCalibration();
            // The legacy tests rely on this earlier format version so that the 61-column atten
            // path layout is read.
            if (legacy)
            {
                Library.MiscInfo.WriteCalFileFormatVersion(20200101, out msg);
            }
            Library.PowerInfo.TargetPowerSet(SystemSetup.Andromeda, 2, out msg);
            // Row 0 holds the DAC value of each of the 31 steps and rows 1 to 400 the response per
            // flatness point, so at point 1 the response of step s is read from row 1.
            AttenuatorTables.FillCalFile("CH4_CUSTIF_UC_AMP_PATH_RESPONSE_TXRX", Table(401, 31, (row, step) => row == 0 ? -4.5 + 0.1 * step : -step));
            int columns = legacy ? 61 : 62;
            // Written as raw bytes, each row's doubles one after another (401 × columns × 8
            // bytes), so the same call serves both the 61- and 62-column layouts.
            AttenuatorTables.FillCalFileFromBytes("CH4_CUSTIF_UC_ATTEN_PATH_RESPONSE_TXRX",
                Table(401, columns, (row, column) => row == 0 ? -0.1 * column : column).SelectMany(row => row).SelectMany(BitConverter.GetBytes).ToArray());
        }

        /// <summary>
        /// Builds a UC result for 8400 MHz on the output connector; expectedOutputPower is the only
        /// input the tests vary, and the required gain is it minus the -10 dB IF power.
        /// </summary>
        private E7770UCCompensatorResult UCResult(double expectedOutputPower)
        {
            return new E7770UCCompensatorResult(new E7770UCCompensatorConfig(DutIFChannel, LibraryType.Debug, FrequencyMHz, Connector.OutputConnector, expectedOutputPower));
        }

        [Fact] // Job 31
        public void UCCompensationGivesIfPowerCableAlignmentLoAndVattSettingsAndTheV1Path()
        {
            WriteUCCalibration(legacy: false);
            // Each of these per-channel values is expected back unchanged in the result's hardware
            // settings.
            Library.AttenuatorInfo.DefaultAttenuationVATT1UCSet(ChannelIndex, SystemSetup.Andromeda, 6.5, out msg);
            Library.AttenuatorInfo.LOAttenuatorSettingsSet(ChannelIndex, 3.5, 7, out msg);
            // The two trailing arguments reappear as LOAtt1_P1dBBackoff 1.25 and
            // LOAtt2_P1dBBackoff 2.5.
            Library.AttenuatorInfo.P1dBBackoffSet(UpDownPowerGainControl.LOAtt, true, 0, out msg, 1.25, 2.5);
            Library.PowerInfo.LoDetectorValueSet(ChannelIndex, 0.8, out msg);
            Library.PowerInfo.LoPowerSet(ChannelIndex, 13, out msg);

            // A required gain of -3 - (-10) = 7 dB takes the amp path at the step whose response is -7.
            var result = UCResult(-3);
            var settings = result.hwSettings;
            var uc = settings.UcHwSettings;

            // LOFreq 8500 is the 8400 MHz centre plus the 100 MHz IF, and both IF indexes are 1
            // because the actual IF lands on flatness point 1.
            Assert.Equal((4, 8500.0, 100.0, 100.0, 1, 1), (result.Channel, result.LOFreq, result.IFFreq, result.IFActualFreq, result.IFFreqIndex, result.IFActualFreqIndex));
            Assert.Equal(-10, result.IfPower);
            // Both values come from channel 4's row at point 1: reading 42 from column 0 and gain
            // -3 from column 400.
            Assert.Equal((42.0, -3.0, ConnectionOption.x1x2IFConnect), (result.CableAlignmentTarget, result.CableAlignmentPathGain, result.CableAlignmentPath));
            Assert.Equal((3.5, 7.0, 1.25, 2.5), (settings.LOAtt1_dB.val, settings.LOAtt2_dB.val, settings.LOAtt1_P1dBBackoff.val, settings.LOAtt2_P1dBBackoff.val));
            Assert.Equal((0.8, 13.0, 6.5), (settings.LODetTarget.val, settings.LOPower.val, uc.VATT1UC_dB.val));
            Assert.Equal(ConnectionOption.x1x2UCConnectWithAmp, uc.UCPath.val);
            // Step 7 gives DAC -4.5 + 0.7 from row 0, while VATT3UC stays at 30 dB with DAC 0 on
            // the amp path.
            Assert.Equal((8.0, -4.5 + 0.1 * 7, 30.0, 0.0), (uc.VATT2UC_dB.val, uc.VATT2UC_DAC.val, uc.VATT3UC_dB.val, uc.VATT3UC_DAC.val));
            // Both amp path responses equal the requested -3 dB output, and the unused atten path
            // response stays 0.
            Assert.Equal((-3.0, -3.0, 0.0), (uc.UCAmpPathResponse.val, uc.UCAmpPathResponse_FrontPanel.val, uc.UCAttenPathResponse.val));

            // -40 dB takes the atten path at column 40, past the 31 VATT2UC columns: VATT3UC step 9.
            uc = UCResult(-50).hwSettings.UcHwSettings;
            Assert.Equal(ConnectionOption.x1x2UCConnectAbsorptive, uc.UCPath.val);
            // The DAC -4.0 is row 0 of column 40, reported on VATT3UC while VATT2UC is held at 30
            // dB with DAC 0.
            Assert.Equal((30.0, 0.0, 9.0, -0.1 * 40), (uc.VATT2UC_dB.val, uc.VATT2UC_DAC.val, uc.VATT3UC_dB.val, uc.VATT3UC_DAC.val));
            // Again the chosen path's responses equal the requested -50 dB and the other path's
            // response is 0.
            Assert.Equal((-50.0, -50.0, 0.0), (uc.UCAttenPathResponse.val, uc.UCAttenPathResponse_FrontPanel.val, uc.UCAmpPathResponse.val));
        }

        [Fact] // Job 31: Legacy layout
        public void UCCompensationInTheLegacyLayoutTakesVatt3UCFromColumn30()
        {
            WriteUCCalibration(legacy: true);

            // Column 40 of the 61: VATT3UC at 30 dB, VATT2UC step 10.
            var uc = UCResult(-50).hwSettings.UcHwSettings;

            Assert.Equal(ConnectionOption.x1x2UCConnectAbsorptive, uc.UCPath.val);
            // Unlike V1, column 40's DAC of -4.0 is reported on VATT2UC, and VATT3UC holds 30 dB
            // with DAC 0.
            Assert.Equal((10.0, -0.1 * 40, 30.0, 0.0), (uc.VATT2UC_dB.val, uc.VATT2UC_DAC.val, uc.VATT3UC_dB.val, uc.VATT3UC_DAC.val));
            Assert.Equal(-50, uc.UCAttenPathResponse.val);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UCPathTurnsToTheAttenPathAtARequiredGainOfMinus3dB(bool legacy)
        {
            // Both layouts give the same settings at small atten columns, so one theory checks the
            // boundary for each.
            WriteUCCalibration(legacy);

            // -13 - (-10) = -3 dB of required gain: exactly -3 already selects the atten path, at
            // column 3 with response 3.
            var atBoundary = UCResult(-13).hwSettings.UcHwSettings;
            Assert.Equal(ConnectionOption.x1x2UCConnectAbsorptive, atBoundary.UCPath.val);
            // Column 3 reports VATT2UC at 3 dB with DAC -0.3, and VATT3UC at 0 dB with DAC -4.5,
            // equal to the amp table's step 0 DAC.
            Assert.Equal((3.0, -0.1 * 3, 0.0, -4.5), (atBoundary.VATT2UC_dB.val, atBoundary.VATT2UC_DAC.val, atBoundary.VATT3UC_dB.val, atBoundary.VATT3UC_DAC.val));
            // -12.9 gives -2.9 dB of required gain, just above the boundary, so it stays on the
            // amp path.
            Assert.Equal(ConnectionOption.x1x2UCConnectWithAmp, UCResult(-12.9).hwSettings.UcHwSettings.UCPath.val);
        }

        [Fact] // Job 32
        public void DCCompensationGivesRfPowerCableAlignmentDacSettingsAndResponses()
        {
            // Only the base tables are written here, with no UC tables.
            WriteChannelCalibration();
            // Rows 0-2 hold the three VATT settings of a column, the rows below its response.
            AttenuatorTables.FillCalFile("CH4_CUSTIF_DC_ATTEN_RESPONSE_TXRX", Table(403, 91, (row, column) => row < 3 ? 0.01 * (row + 1) * column : -column));
            // This 0.5 dB offset is what separates the front panel response from the plain one
            // checked below.
            Library.AttenuatorInfo.AttenPathDCOffsetSet(ChannelIndex, 0.5, out msg);

            // A required gain of -20 - (-60) = 40 dB picks the column whose response is -40.
            var result = new E7770DCCompensatorResult(new E7770DCCompensatorConfig(DutIFChannel, LibraryType.Debug, FrequencyMHz, Connector.OutputConnector, -60));
            var settings = result.hwSettings.DcHwSettings;

            Assert.Equal(5 - 12, result.RfPower);
            Assert.Equal((42.0, -3.0), (result.CableAlignmentTarget, result.CableAlignmentPathGain));
            // Column 40 gives 0.4, 0.8 and 1.2 from rows 0-2.
            Assert.Equal(new[] { 0.01 * 40, 0.02 * 40, 0.03 * 40 }, new[] { settings.VATT1DC_DAC.val, settings.VATT2DC_DAC.val, settings.VATT3DC_DAC.val });
            Assert.Equal(23, settings.VATT4DC_dB.val);
            Assert.Equal(-20, settings.DCAttenPathResponse.val);
            // -20 less the 0.5 dB offset set above gives -20.5.
            Assert.Equal(-20.5, settings.DCAttenPathResponse_FrontPanel.val);
        }

        [Fact] // Job 33
        public void EveryOverrideWinsOverTheComputedValue()
        {
            WriteChannelCalibration();
            var config = new E7770DCCompensatorConfig(DutIFChannel, LibraryType.Debug, FrequencyMHz, Connector.OutputConnector, -60);
            // One UC and one DC result, each checked the same way through their common base type.
            var results = new E7770CompensatorResult[] { UCResult(-3), new E7770DCCompensatorResult(config) };

            foreach (var result in results)
            {
                // Each result type must expose exactly 16 properties ending in _Override, each
                // paired with a property of the same name without the suffix.
                var overrides = result.GetType().GetProperties().Where(property => property.Name.EndsWith("_Override")).ToList();
                Assert.Equal(16, overrides.Count);
                foreach (PropertyInfo over in overrides)
                {
                    PropertyInfo value = result.GetType().GetProperty(over.Name.Replace("_Override", ""));
                    Type type = over.PropertyType;
                    // Picks a value unlike the type's default: 123.5 for double, 77 for int,
                    // member 9 for an enum, otherwise a new E7770HwSettings.
                    object overridden = type == typeof(double) ? 123.5 : type == typeof(int) ? 77 : type.IsEnum ? Enum.ToObject(type, 9) : (object)new E7770HwSettings();

                    // The override is set first and the plain property then reset to its default,
                    // so the assertion shows that writing the computed value does not hide an
                    // override already in place.
                    over.SetValue(result, overridden);
                    value.SetValue(result, Activator.CreateInstance(type));

                    Assert.Equal(overridden, value.GetValue(result));
                }
            }
        }

        [Fact] // Job 34
        public void HwSettingsClearUnsetsEveryConfigValueAndKeepsTheValues()
        {
            var settings = new E7770HwSettings();
            // Values are set on the UC part, the DC part and a top-level field, so clear is
            // checked at each level.
            settings.UcHwSettings.VATT2UC_DAC.val = -3.5;
            settings.UcHwSettings.UCPath.val = ConnectionOption.x1x2UCConnectWithAmp;
            settings.DcHwSettings.VATT4DC_dB.val = 23;
            settings.DcHwSettings.DCAttenPathResponse_FrontPanel.val = -20;
            settings.LOPower.val = 13;

            settings.clear();

            Assert.False(settings.LOPower.isSet);
            foreach (HwSettings part in new HwSettings[] { settings.UcHwSettings, settings.DcHwSettings })
            {
                // Reflection reads isSet on every public field of each part, so every field is
                // checked, not only those set above.
                Assert.All(part.GetType().GetFields(), field => Assert.False((bool)field.FieldType.GetProperty("isSet").GetValue(field.GetValue(part))));
            }
            // clear only resets the isSet flags; the stored values survive.
            Assert.Equal((-3.5, ConnectionOption.x1x2UCConnectWithAmp), (settings.UcHwSettings.VATT2UC_DAC.val, settings.UcHwSettings.UCPath.val));
            Assert.Equal((23.0, -20.0), (settings.DcHwSettings.VATT4DC_dB.val, settings.DcHwSettings.DCAttenPathResponse_FrontPanel.val));
        }
    }
}
