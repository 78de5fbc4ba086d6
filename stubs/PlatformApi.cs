// Stand-in for the instrument platform's API that the library imports. Only the members the
// library calls are here; the numbers of Connector are the ones the library compares against.
using System;
using Keysight.UXM.Platform.CIU.FileIo;

namespace Keysight.UXM.Platform.CIU
{
    public enum FileSystemLocation { Flash, PC }

    public class CIUException : Exception
    {
        public CIUException(string message) : base(message) { }
    }

    /// <summary>One instrument channel's calibration storage: its flash, and a copy on the PC.</summary>
    public interface ICIUChannelCalibration
    {
        string PCPath { get; set; }
        void SetLocation(FileSystemLocation location);
        void ReadFile(string fileName, out byte[] data);
        void ReadFile(string fileName, string localPath);
        void WriteFile(string fileName, byte[] data, bool overwrite);
        void GetFiles(out string[] files);
    }

    public interface ICIUChannelCard
    {
        string Serial { get; }
    }

    public interface ICIUDUTIFChannel
    {
        ICIUChannelCard ParentChannelCard { get; }
        void GetFrequencyPlanInformation(uint frequencyMHz, out IFrequencyPlan plan);
        void GetCalibrationData(out ICIUChannelCalibration calibration);
    }

    public enum Connector
    {
        IfOutputConnector = 0,
        OutputConnector = 1,
        RFInput = 3,
        P1 = 4
    }

    public enum UpDownPowerGainControl
    {
        LO, O20_DB_H, O20_DB_L, DC, O14_DB_H, O14_DB_L, O10_DB_H,
        LOAtt, VATT1UC_dB, VATT2UC_dB, VATT3UC_dB, VATT1DC_dB, VATT2DC_dB, VATT3DC_dB, VATT4DC_dB,
        VATT2UC, VATT3UC, VATT1DC, VATT2DC, VATT3DC
    }

    public enum ConnectionOption { x1x2IFConnect, x1x2UCConnectWithAmp, x1x2UCConnectAbsorptive }

    public enum ABUSMeasurements { InputIFDetector }
}

namespace Keysight.UXM.Platform.CIU.FileIo
{
    public interface IFrequencyPlan
    {
        double RFCentreFrequencyMHz { get; }
        double LOFrequencyMHz { get; }
        double IFFrequencyMHz { get; }
    }
}

namespace Keysight.InstrumentServices.Common.Domain
{
    public enum Channel { A, B }
}
