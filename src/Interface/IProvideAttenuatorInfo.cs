/*
 * Declares the attenuator-related calibration accessors that a cal-file store exposes, on top of
 * the file-level operations it inherits from IStoreCalFiles. Entries are addressed by channel, and
 * then, depending on the table, by an UpDownPowerGainControl, SystemSetup, Connector, step index,
 * column or frequency index. Most entries come as a Set and a Get that take the same key
 * parameters. Every method declared here also hands back an IInternalMessage through its
 * errorMessage out parameter.
 */
using Keysight.UXM.Platform.CIU;
using E7770CalFileLibrary.ErrorQueue;
using System;
using System.Collections.Generic;

namespace E7770CalFileLibrary.Interface
{
    public interface IProvideAttenuatorInfo : IStoreCalFiles
    {
        /// <summary>
        /// The two LO attenuator values are optional and default to 0, so a caller that leaves them
        /// out supplies zeros.
        /// </summary>
        void P1dBBackoffSet(UpDownPowerGainControl attenuator, Boolean loAttenuators, double attenuatorValue, out IInternalMessage errorMessage, double loAtt1Val = 0, double loAtt2Val = 0);
        /// <summary>
        /// LOAtt1 and LOAtt2 default to false, so a call that leaves them out is keyed by the
        /// attenuator control alone.
        /// </summary>
        double P1dBBackoffGet(UpDownPowerGainControl attenuator, out IInternalMessage errorMessage, Boolean LOAtt1 = false, Boolean LOAtt2 = false);
        void LOAttenuatorSettingsSet(int channel, double vatt1, double vatt2, out IInternalMessage errorMessage);
        List<double> LOAttenuatorSettingsGet(int channel, out IInternalMessage errorMessage);
        /// <summary>
        /// Takes the settings and their relative losses as two separate lists. DACSensitivityGetAll
        /// returns the same two lists through out parameters, while DACSensitivityGet returns a
        /// single double for one setting.
        /// </summary>
        void DACSensitivitySet(UpDownPowerGainControl attenuator, List<double> attSetting, List<double> relativeAttSettingLoss, out IInternalMessage errorMessage);
        void DACSensitivityGetAll(UpDownPowerGainControl attenuator, out List<double> attSetting, out List<double> relativeAttSettingLoss, out IInternalMessage errorMessage);
        double DACSensitivityGet(UpDownPowerGainControl attenuator, double attSetting, out IInternalMessage errorMessage);
        /// <summary>
        /// The VATT1UC default and relative-response entries are keyed by channel plus SystemSetup,
        /// unlike the LO settings above, which take only a channel.
        /// </summary>
        void DefaultAttenuationVATT1UCSet(int channel, SystemSetup systemSetup, double value, out IInternalMessage errorMessage);
        double DefaultAttenuationVATT1UCGet(int channel, SystemSetup systemSetup, out IInternalMessage errorMessage);
        void RelativeResponseVATT1UCSet(int channel, SystemSetup systemSetup, List<double> data, out IInternalMessage errorMessage);
        List<double> RelativeResponseVATT1UCGet(int channel, SystemSetup systemSetup, out IInternalMessage errorMessage);
        /// <summary>
        /// The amp-path and atten-path UC entries share the channel, output connector and
        /// VATT2UCStep key. The atten-path methods add isVATT3UCAtMaxAtten as a further key.
        /// </summary>
        void AmpPathUCSettingsSet(int channel, Connector outputConnector, int VATT2UCStep, double data, out IInternalMessage errorMessage);
        void AmpPathUCResponseSet(int channel, Connector outputConnector, int VATT2UCStep, List<double> data, out IInternalMessage errorMessage);
        void AttenPathUCSettingsSet(int channel, Connector outputConnector, int VATT2UCStep, Boolean isVATT3UCAtMaxAtten, double data, out IInternalMessage errorMessage);
        void AttenPathUCResponseSet(int channel, Connector outputConnector, int VATT2UCStep, Boolean isVATT3UCAtMaxAtten, List<double> data, out IInternalMessage errorMessage);
        /// <summary>
        /// The GetSweep form returns a whole list for a key, while the Get form below picks out one
        /// double by frequencyFlatnessIndex.
        /// </summary>
        List<double> AmpPathUCResponseGetSweep(int channel, Connector outputConnector, int VATT2UCStep, out IInternalMessage errorMessage);
        double AmpPathUCResponseGet(int channel, Connector outputConnector, int frequencyFlatnessIndex, int VATT2UCStep, out IInternalMessage errorMessage);
        List<double> AttenPathUCResponseGetSweep(int channel, Connector outputConnector, int VATT2UCStep, Boolean isVATT3UCAtMaxAtten, out IInternalMessage errorMessage);
        double AttenPathUCResponseGet(int channel, Connector outputConnector, int frequencyFlatnessIndex, int VATT2UCStep, Boolean isVATT3UCAtMaxAtten, out IInternalMessage errorMessage);
        /// <summary>
        /// These three pairs each carry two numbers per channel, a dB value and a setting, which
        /// are written together and read back together through out parameters.
        /// </summary>
        void TargetPowerAMP1DCSet(int channel, double attenuationDB, double attenuationSetting, out IInternalMessage errorMessage);
        void TargetPowerAMP1DCGet(int channel, out double attenuationDB, out double attenuationSetting, out IInternalMessage errorMessage);
        void DefaultAttenuationVATT2DCSet(int channel, double attenuationDB, double attenuationSetting, out IInternalMessage errorMessage);
        void DefaultAttenuationVATT2DCGet(int channel, out double attenuationDB, out double attenuationSetting, out IInternalMessage errorMessage);
        void DefaultAttenuationVATT3DCSet(int channel, double attenuationDB, double attenuationSetting, out IInternalMessage errorMessage);
        void DefaultAttenuationVATT3DCGet(int channel, out double attenuationDB, out double attenuationSetting, out IInternalMessage errorMessage);
        /// <summary>
        /// Keyed by the three DC step indexes and the input connector. The overload further down
        /// takes a single column index in place of the three steps.
        /// </summary>
        void AttenPathDCSettingsSet(int channel, 
            int VATT1DCStep, int VATT2DCStep, int VATT3DCStep, 
            double VATT1DCSetting, double VATT2DCSetting, double VATT3DCSetting, 
            Connector inputConnector, 
            out IInternalMessage errorMessage);
        void AttenPathDCResponseSet(int channel, 
            int VATT1DCStep, int VATT2DCStep, int VATT3DCStep, 
            List<double> data, 
            Connector inputConnector, 
            out IInternalMessage errorMessage);
        /// <summary>
        /// Two overloads read one value: this one by the three step indexes, the next by a column
        /// index. Both also take a frequencyFlatnessIndex and a connector.
        /// </summary>
        double AttenPathDCResponseGet(int channel, 
            int frequencyFlatnessIndex, int VATT1DCStep, int VATT2DCStep, int VATT3DCStep, 
            Connector inputConnector, 
            out IInternalMessage errorMessage);
        double AttenPathDCResponseGet(int channel, 
            int frequencyFlatnessIndex, int columnIndex, 
            Connector inputConnector, 
            out IInternalMessage errorMessage);
        /// <summary>
        /// Holds frequencyIndex fixed and returns a list. The frequency sweep below holds
        /// columnNumber fixed instead.
        /// </summary>
        List<double> AttenPathDCResponseGetAttenuationSweep(int channel, 
            int frequencyIndex, Connector inputConnector, 
            out IInternalMessage errorMessage);
        List<double> AttenPathDCResponseGetFrequencySweep(int channel, 
            int columnNumber, Connector inputConnector, 
            out IInternalMessage errorMessage); 
        /// <summary>
        /// Each of the three path offsets is one double per channel, and each has its own Get
        /// below.
        /// </summary>
        void AttenPathUCOffsetSet(int channel, double value, out IInternalMessage errorMessage);
        void AmpPathUCOffsetSet(int channel, double value, out IInternalMessage errorMessage);
        void AttenPathDCOffsetSet(int channel, double value, out IInternalMessage errorMessage);
        double AttenPathUCOffsetGet(int channel, out IInternalMessage errorMessage);
        double AmpPathUCOffsetGet(int channel, out IInternalMessage errorMessage);
        double AttenPathDCOffsetGet(int channel, out IInternalMessage errorMessage);
        /// <summary>
        /// Column-addressed counterpart of the step-addressed settings setter above.
        /// </summary>
        void AttenPathDCSettingsSet(int channel,
            int column,
            double VATT1DCSetting, double VATT2DCSetting, double VATT3DCSetting, 
            Connector inputConnector, 
            out IInternalMessage errorMessage);
        /// <summary>
        /// Column-addressed counterpart of the step-addressed response setter above.
        /// </summary>
        void AttenPathDCResponseSet(int channel, 
            int column, List<double> data, 
            Connector inputConnector, 
            out IInternalMessage errorMessage);
    }
}
