// Writes a small calibration for channel 4 into a flash folder through the stand-in storage, then
// asks the library for the UC and DC compensation at 8400 MHz and prints what it chose.
using System;
using System.Collections.Generic;
using System.Linq;
using E7770CalFileLibrary;
using E7770CalFileLibrary.Compensation;
using E7770CalFileLibrary.ErrorQueue;
using E7770CalFileLibrary.Interface;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.UXM.Platform.CIU;

namespace E7770CalFileLibrary.Examples
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            const int channel = 4;
            IInternalMessage msg;
            // args[0] names the folder that stands for the channel's flash; with no argument, this
            // line throws IndexOutOfRangeException before anything is written.
            var storage = new FolderChannelCalibration(args[0], Channel.A);
            var library = new CalFileLibrary();
            // Debug is needed here: the tests show that Production gives handlers that are not
            // IStoreCalFilesEx, and the cast in the loop below would then throw
            // InvalidCastException.
            library.Initialize(LibraryType.Debug, storage);
            // Every table is zero-filled first, so the file count that IsCalibrationValid checks
            // is met.
            foreach (var handler in new IStoreCalFiles[] { library.AttenuatorInfo, library.FrequencyInfo, library.PowerInfo, library.MiscInfo })
            {
                ((IStoreCalFilesEx)handler).InitAllFilesToZero();
            }

            // One value serves as both the timestamp and the format record. A current record is
            // detected as V1, as in the tests.
            double today = double.Parse(DateTime.Today.ToString("yyyyMMdd"));
            library.MiscInfo.SetTimestamp(today, out msg);
            library.MiscInfo.WriteCalFileFormatVersion(today, out msg);
            // Flatness points every 5 MHz from 100 MHz: the 1000 MHz IF is point 181.
            library.FrequencyInfo.FlatnessFreqIndexSet(channel, true, Enumerable.Range(0, 400).Select(i => 100 + 5.0 * i).ToList(), out msg);
            // LOAttenuatorSettingsGet(4, ...) returns these two values in this order.
            library.AttenuatorInfo.LOAttenuatorSettingsSet(channel, 3.5, 7.0, out msg);
            library.PowerInfo.TargetPowerSet(SystemSetup.Andromeda, 2.0, out msg);
            // UC amp path: step s has DAC setting -4.5 + 0.1 s and a response of -s dB at every frequency.
            for (int step = 0; step <= 30; step++)
            {
                // Steps run from 0 to 30, the last step AmpPathUCSettingsSet accepts (31 throws in
                // the tests), so the DAC settings go from -4.5 to -1.5.
                library.AttenuatorInfo.AmpPathUCSettingsSet(channel, Connector.OutputConnector, step, -4.5 + 0.1 * step, out msg);
                // Each response holds 400 values, one per flatness point written above.
                library.AttenuatorInfo.AmpPathUCResponseSet(channel, Connector.OutputConnector, step, Enumerable.Repeat(-1.0 * step, 400).ToList(), out msg);
            }
            // DC atten path: column c has VATT settings c/20, -c/20, c/100 and a response of c dB.
            for (int column = 0; column <= 90; column++)
            {
                // There are 91 columns, 0 to 90; at column 90 the settings are 4.5, -4.5 and 0.9,
                // below the 5.1 that the tests show being rejected.
                library.AttenuatorInfo.AttenPathDCSettingsSet(channel, column, column / 20.0, -column / 20.0, column / 100.0, Connector.OutputConnector, out msg);
                library.AttenuatorInfo.AttenPathDCResponseSet(channel, column, Enumerable.Repeat(1.0 * column, 400).ToList(), Connector.OutputConnector, out msg);
            }

            // Detection reads the format record just written; run before the writes, it would give
            // Unknown.
            library.DetectAndApplyCalFileFormat(LibraryType.Debug, storage);
            library.IsCalibrationValid(1, out string validity);
            Console.WriteLine($"Format: {library.FormatVersion}; {validity}");

            var dutIFChannel = new StandInDUTIFChannel(storage, "EXAMPLE", 1000);
            // dutIFChannel hands back the same storage, so this config reads what the Debug
            // library wrote above; its own CalFiles log is drained at the end.
            var ucConfig = new E7770UCCompensatorConfig(dutIFChannel, LibraryType.Production, 8400, Connector.OutputConnector, -3.0);
            var uc = new E7770UCCompensatorResult(ucConfig);
            var ucSettings = uc.hwSettings.UcHwSettings;
            Console.WriteLine($"UC: channel {uc.Channel}, IF index {uc.IFActualFreqIndex}, IF power {uc.IfPower}, path {ucSettings.UCPath.val}, " +
                $"VATT2UC {ucSettings.VATT2UC_dB.val} dB (DAC {ucSettings.VATT2UC_DAC.val:0.0}), amp path response {ucSettings.UCAmpPathResponse.val}, " +
                $"LO attenuators {uc.hwSettings.LOAtt1_dB.val} / {uc.hwSettings.LOAtt2_dB.val} dB");

            var dcConfig = new E7770DCCompensatorConfig(dutIFChannel, LibraryType.Production, 8400, Connector.OutputConnector, -10.0);
            var dc = new E7770DCCompensatorResult(dcConfig);
            var dcSettings = dc.hwSettings.DcHwSettings;
            Console.WriteLine($"DC: VATT DACs {dcSettings.VATT1DC_DAC.val} / {dcSettings.VATT2DC_DAC.val} / {dcSettings.VATT3DC_DAC.val}, " +
                $"atten path response {dcSettings.DCAttenPathResponse.val}");

            Console.WriteLine("Message log:");
            // ClearQueue empties each log as it returns it, in the order library, UC, DC, so every
            // message is printed once.
            foreach (string message in new[] { library, ucConfig.CalFiles, dcConfig.CalFiles }.SelectMany(calFiles => calFiles.InternalMessageLog.ClearQueue()))
            {
                Console.WriteLine("  " + message);
            }
        }
    }
}
