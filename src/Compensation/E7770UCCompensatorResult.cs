/*
 * Builds the hardware settings for the upconversion test from the calibration files. The target IF
 * power, reduced by the crest factor adjustment, is computed first and stored in IfPower. The gain
 * routines depend on it because each one measures the required gain against it. The cable
 * alignment lookup may fail with ArgumentOutOfRangeException; in that case the target and gain
 * fall back to 0.0. The attenuator defaults and P1dB backoffs are then written into the shared
 * hwSettings.UcHwSettings. Finally, one of two gain routines is chosen by calibration file format.
 * Each routine scores candidate attenuator steps by how closely their measured gain cancels the
 * required gain. It then sets either the amplifier path or the absorptive attenuation path. Every
 * cal-file lookup passes its message into m_InternalLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using E7770CalFileLibrary;
using E7770CalFileLibrary.ErrorQueue;

using Keysight.UXM.Platform.CIU;


namespace E7770CalFileLibrary.Compensation
{
    /// <summary>
    /// Data structure for storing intermediary results obtained when applying power compensation for the E7770
    /// for the upconversion path test.
    /// </summary>
    public class E7770UCCompensatorResult : E7770CompensatorResult
    {
        /// <summary>
        /// The measured IF Power for the center frequency for the current options of specific strain, digitizer,
        /// and IF frequency.
        /// </summary>
        public double IfPower { get { return m_IfPower.Val; } set { m_IfPower.Val = value; } }

        /// <summary>
        /// Method for storing an override value in case the calibration data does not have a valid
        /// IF Power value at the current system settings. Using an override does not save the value
        /// to the calibration block, it will only be used temporarily.
        /// </summary>
        public double IfPower_Override { set { m_IfPower.Over = value; } }
        /// <summary>
        /// IfPower and IfPower_Override both go through this one holder: the property reads and
        /// writes Val, and the override writes only Over.
        /// </summary>
        private CompensatorResult<double> m_IfPower = new CompensatorResult<double>();

        /// <summary>
        /// Constructor for the results of applying power compensation in the the UC test for the E7770.
        /// </summary>
        /// <param name="config">
        /// The configuration object being used to apply compensation.
        /// </param>
        public E7770UCCompensatorResult(E7770UCCompensatorConfig config) : base(config)
        {
            IInternalMessage internalMsg = null;
            // The target power depends only on the system setup; every later gain decision is
            // measured against this value.
            IfPower = config.CalFiles.PowerInfo.TargetPowerGet(config.SystemSetup, out internalMsg);
            m_InternalLog.EnqueueMessage(internalMsg);

            // apply crest factor adjustment
            IfPower -= config.CrestFactorAdjustment;

            // prepare for cable align
            CableAlignmentDetector = ABUSMeasurements.InputIFDetector;
            // These connector and path values are the same ones the downconversion result uses for
            // its cable alignment.
            CableAlignmentOutputConnector = Connector.IfOutputConnector;
            CableAlignmentPath = ConnectionOption.x1x2IFConnect;
            
            double cableAlignRef = 0.0;
            double cableAlignGain = 0.0;

            Console.WriteLine("Getting cable align data for: ");
            Console.WriteLine("Channel " + Channel);
            Console.WriteLine("IFActualFreqIndex " + IFActualFreqIndex);

            // An out-of-range channel or frequency index makes the cable alignment target and gain
            // fall back to 0.0, so the constructor continues instead of failing; the error goes to
            // the internal log.
            try
            {
                config.CalFiles.PowerInfo.CableAlignDetectorReferenceGet(Channel, false, IFActualFreqIndex, out cableAlignRef, out cableAlignGain, out internalMsg);
                m_InternalLog.EnqueueMessage(internalMsg);
            }
            catch(System.ArgumentOutOfRangeException exception)
            {
                cableAlignGain = 0.0;
                cableAlignRef = 0.0;
                // The message records the exception's type name and the current method's name,
                // which is ".ctor" inside a constructor. The zeros mark the file, column and row
                // fields as not applicable.
                m_InternalLog.EnqueueMessage(new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, null, 0, 0, 0, 0, exception.ToString()));
            }

            Console.WriteLine("Cable Align Target: " + cableAlignRef);
            Console.WriteLine("Cable Align Path Gain: " + cableAlignGain);

            // These fields hold either the looked-up values or 0.0 when the lookup threw.
            CableAlignmentTarget = cableAlignRef;
            CableAlignmentPathGain = cableAlignGain;

            // VATT2 and VATT3 start at 0 dB here; both gain routines later overwrite these two
            // settings.
            hwSettings.UcHwSettings.VATT1UC_dB.val = config.CalFiles.AttenuatorInfo.DefaultAttenuationVATT1UCGet(Channel, config.SystemSetup, out internalMsg);
            m_InternalLog.EnqueueMessage(internalMsg);

            hwSettings.UcHwSettings.VATT2UC_dB.val = 0;

            hwSettings.UcHwSettings.VATT3UC_dB.val = 0;

            // Each backoff lookup is followed by its own enqueue, so the log keeps one message per
            // lookup.
            hwSettings.UcHwSettings.VATT1UC_P1dBBackoff.val = config.CalFiles.AttenuatorInfo.P1dBBackoffGet(UpDownPowerGainControl.VATT1UC_dB, out internalMsg);
            m_InternalLog.EnqueueMessage(internalMsg);

            hwSettings.UcHwSettings.VATT2UC_P1dBBackoff.val = config.CalFiles.AttenuatorInfo.P1dBBackoffGet(UpDownPowerGainControl.VATT2UC_dB, out internalMsg);
            m_InternalLog.EnqueueMessage(internalMsg);

            hwSettings.UcHwSettings.VATT3UC_P1dBBackoff.val = config.CalFiles.AttenuatorInfo.P1dBBackoffGet(UpDownPowerGainControl.VATT3UC_dB, out internalMsg);
            m_InternalLog.EnqueueMessage(internalMsg);

            // Only V1 uses the V1 routine. Legacy, Unknown and any other value all take the legacy
            // routine.
            if (config.CalFiles.FormatVersion == E7770CalFileLibrary.Interface.CalFileFormatVersion.V1)
            {
                GetUCGainSettings_V1(config);
            }
            else if (config.CalFiles.FormatVersion == E7770CalFileLibrary.Interface.CalFileFormatVersion.Legacy)
            {
                GetUCGainSettings_Legacy(config);
            }
            else
            {
                GetUCGainSettings_Legacy(config);
            }
            
        }

        /// <summary>
        /// Chooses between the amplifier path and the absorptive path, then picks the VATT2 step
        /// and VATT3 state whose measured gain best matches the required gain.
        /// </summary>
        private void GetUCGainSettings_Legacy(E7770UCCompensatorConfig config)
        {
            IInternalMessage internalMsg = null;
            // Example: ExpectedOutputPower 0 and IfPower -5 give a required gain of 5, which
            // selects the amplifier branch. ExpectedOutputPower -10 gives -5, which selects the
            // attenuation branch.
            double requiredGain = config.ExpectedOutputPower - IfPower;
            if (requiredGain > -3)
            {
                var gainResponseList = new Dictionary<int, double>();
                // Steps 0 to 30 are read from the amplifier path sweep. The first entry of each
                // sweep is dropped, so index IFActualFreqIndex - 1 reads the entry originally at
                // IFActualFreqIndex. An IFActualFreqIndex of 0 gives index -1, which the list
                // rejects.
                for (int i = 0; i < 31; i++)
                {
                    var measuredGains = config.CalFiles.AttenuatorInfo.AmpPathUCResponseGetSweep(Channel, config.OutputPort,
                        i, out internalMsg);
                    m_InternalLog.EnqueueMessage(internalMsg);
                    measuredGains.RemoveAt(0);
                    double measuredGain = measuredGains[IFActualFreqIndex - 1];

                    gainResponseList.Add(i, measuredGain);
                }

                // The score is |measured + requiredGain|, so the best step's gain is nearest to
                // -requiredGain. Example: with requiredGain 5, gains of -4.8 and -5.3 score 0.2
                // and 0.3, so -4.8 wins. The dictionary always holds 31 entries, so FirstOrDefault
                // always returns a real entry.
                var bestGainResponse = gainResponseList.OrderBy(item => Math.Abs(item.Value + requiredGain)).FirstOrDefault();
                // The DAC value is looked up for the chosen step with a third argument of 0.
                hwSettings.UcHwSettings.VATT2UC_DAC.val = (config.CalFiles.AttenuatorInfo.AmpPathUCResponseGet(Channel, config.OutputPort, 0,
                    bestGainResponse.Key, out internalMsg));
                m_InternalLog.EnqueueMessage(internalMsg);

                // On the amplifier path the dB setting is the step plus one, and VATT3 is set to
                // 30 dB with DAC 0.
                hwSettings.UcHwSettings.VATT2UC_dB.val = bestGainResponse.Key + 1;
                hwSettings.UcHwSettings.VATT3UC_DAC.val = 0;
                hwSettings.UcHwSettings.VATT3UC_dB.val = 30;
                hwSettings.UcHwSettings.UCPath.val = ConnectionOption.x1x2UCConnectWithAmp;
                
                hwSettings.UcHwSettings.UCAttenPathResponse.val = 0.0;
                hwSettings.UcHwSettings.UCAttenPathResponse_FrontPanel.val = 0.0;
                // The response is IfPower minus the chosen gain. Both attenuation-path responses
                // are zeroed because that path is not selected.
                hwSettings.UcHwSettings.UCAmpPathResponse.val = -bestGainResponse.Value + IfPower;
                hwSettings.UcHwSettings.UCAmpPathResponse_FrontPanel.val = -bestGainResponse.Value + IfPower;
            }
            else
            {
                var gainResponseList = new Dictionary<int, double>();
                bool VATT3IsUsed = false;
                // There are 61 candidates. Keys 0 to 29 read VATT2 step i with VATT3 off. Keys 30
                // to 60 read step i - 30 (0 to 30) with VATT3 on.
                for (int i = 0; i < 61; i++)
                {
                    if (i >= 30)
                    {
                        VATT3IsUsed = true;
                    }
                    if (VATT3IsUsed == false)
                    {

                        var measuredGains = config.CalFiles.AttenuatorInfo.AttenPathUCResponseGetSweep(Channel, config.OutputPort,
                        i, VATT3IsUsed, out internalMsg);
                        m_InternalLog.EnqueueMessage(internalMsg);
                        measuredGains.RemoveAt(0);
                        double measuredGain = measuredGains[IFActualFreqIndex - 1];

                        gainResponseList.Add(i, measuredGain);
                    }
                    else
                    {
                        var measuredGains = config.CalFiles.AttenuatorInfo.AttenPathUCResponseGetSweep(Channel, config.OutputPort,
                        i - 30, VATT3IsUsed, out internalMsg);
                        m_InternalLog.EnqueueMessage(internalMsg);
                        measuredGains.RemoveAt(0);
                        double measuredGain = measuredGains[IFActualFreqIndex - 1];

                        gainResponseList.Add(i, measuredGain);
                    }
                }
                // A winning key of 30 or more means the VATT3-on sweep was used; the key is then
                // shifted back to that sweep's step.
                var bestGainResponse = gainResponseList.OrderBy(item => Math.Abs(item.Value + requiredGain)).FirstOrDefault();
                int bestGainResponseKey = 0;
                if (bestGainResponse.Key >= 30)
                {
                    VATT3IsUsed = true;
                    hwSettings.UcHwSettings.VATT3UC_DAC.val = 0;
                    hwSettings.UcHwSettings.VATT3UC_dB.val = 30;
                    bestGainResponseKey = bestGainResponse.Key - 30;
                }
                else
                {
                    VATT3IsUsed = false;
                    hwSettings.UcHwSettings.VATT3UC_DAC.val = -4.5;
                    hwSettings.UcHwSettings.VATT3UC_dB.val = 0;
                    bestGainResponseKey = bestGainResponse.Key;
                }
                // The DAC comes from element [0] of the sweep for the chosen step. That is the
                // entry the scoring loop removed before reading gains.
                hwSettings.UcHwSettings.VATT2UC_DAC.val = (config.CalFiles.AttenuatorInfo.AttenPathUCResponseGetSweep(Channel, config.OutputPort, bestGainResponseKey,
                    VATT3IsUsed, out internalMsg)[0]);
                m_InternalLog.EnqueueMessage(internalMsg);

                // Example: key 45 gives VATT3 on and step 15, so VATT2UC_dB is 15. In this routine
                // VATT2 always holds the step.
                hwSettings.UcHwSettings.VATT2UC_dB.val = bestGainResponseKey;
                hwSettings.UcHwSettings.UCPath.val = ConnectionOption.x1x2UCConnectAbsorptive;
                hwSettings.UcHwSettings.UCAttenPathResponse.val = -bestGainResponse.Value + IfPower;
                hwSettings.UcHwSettings.UCAttenPathResponse_FrontPanel.val = -bestGainResponse.Value + IfPower;
                hwSettings.UcHwSettings.UCAmpPathResponse.val = 0.0;
                hwSettings.UcHwSettings.UCAmpPathResponse_FrontPanel.val = 0.0;
            }
        }

        /// <summary>
        /// The amplifier branch matches the legacy routine. The attenuation branch differs in its
        /// candidate count, in where it splits VATT3 on from off, and in which attenuator receives
        /// the chosen step.
        /// </summary>
        private void GetUCGainSettings_V1(E7770UCCompensatorConfig config)
        {
            IInternalMessage internalMsg = null;
            double requiredGain = config.ExpectedOutputPower - IfPower;
            if (requiredGain > -3)
            {
                var gainResponseList = new Dictionary<int, double>();
                for (int i = 0; i < 31; i++)
                {
                    var measuredGains = config.CalFiles.AttenuatorInfo.AmpPathUCResponseGetSweep(Channel, config.OutputPort,
                        i, out internalMsg);
                    m_InternalLog.EnqueueMessage(internalMsg);
                    measuredGains.RemoveAt(0);
                    double measuredGain = measuredGains[IFActualFreqIndex - 1];

                    gainResponseList.Add(i, measuredGain);
                }

                var bestGainResponse = gainResponseList.OrderBy(item => Math.Abs(item.Value + requiredGain)).FirstOrDefault();
                hwSettings.UcHwSettings.VATT2UC_DAC.val = (config.CalFiles.AttenuatorInfo.AmpPathUCResponseGet(Channel, config.OutputPort, 0,
                    bestGainResponse.Key, out internalMsg));
                m_InternalLog.EnqueueMessage(internalMsg);

                hwSettings.UcHwSettings.VATT2UC_dB.val = bestGainResponse.Key + 1;
                hwSettings.UcHwSettings.VATT3UC_DAC.val = 0;
                hwSettings.UcHwSettings.VATT3UC_dB.val = 30;
                hwSettings.UcHwSettings.UCPath.val = ConnectionOption.x1x2UCConnectWithAmp;

                hwSettings.UcHwSettings.UCAttenPathResponse.val = 0.0;
                hwSettings.UcHwSettings.UCAttenPathResponse_FrontPanel.val = 0.0;
                // This gives the same value as the legacy form -gain + IfPower.
                hwSettings.UcHwSettings.UCAmpPathResponse.val = IfPower - bestGainResponse.Value;
                hwSettings.UcHwSettings.UCAmpPathResponse_FrontPanel.val = IfPower - bestGainResponse.Value;
            }
            else
            {
                var gainResponseList = new Dictionary<int, double>();
                bool VATT3IsUsed;
                int VATT3key;
                // There are 62 candidates. Keys 0 to 30 read step i with VATT3 off. Keys 31 to 61
                // read step i - 31 with VATT3 on; for example, key 31 reads step 0.
                for (int i = 0; i < 62; i++)
                {
                    VATT3IsUsed = i > 30;
                    VATT3key = VATT3IsUsed ? 31 : 0;
                    var measuredGains = config.CalFiles.AttenuatorInfo.AttenPathUCResponseGetSweep(Channel, config.OutputPort,
                    i - VATT3key, VATT3IsUsed, out internalMsg);
                    m_InternalLog.EnqueueMessage(internalMsg);
                    measuredGains.RemoveAt(0);
                    double measuredGain = measuredGains[IFActualFreqIndex - 1];

                    gainResponseList.Add(i, measuredGain);
                }
                var bestGainResponse = gainResponseList.OrderBy(item => Math.Abs(item.Value + requiredGain)).FirstOrDefault();
                // The same split is applied to the winning key. Example: key 40 gives VATT3 on and
                // step 9, and key 30 gives VATT3 off and step 30.
                VATT3IsUsed = bestGainResponse.Key > 30;
                VATT3key = VATT3IsUsed ? 31 : 0;
                int bestGainResponseKey = bestGainResponse.Key - VATT3key;

                double bestGain = config.CalFiles.AttenuatorInfo.AttenPathUCResponseGetSweep(Channel, config.OutputPort, bestGainResponseKey,
                    VATT3IsUsed, out internalMsg)[0];
                // With VATT3 on, VATT2 is held at 30 dB and DAC 0, and VATT3 takes the step and
                // its DAC. With VATT3 off, VATT2 takes them and VATT3 is set to 0 dB and DAC -4.5.
                hwSettings.UcHwSettings.VATT2UC_dB.val = VATT3IsUsed ? 30 : bestGainResponseKey;
                hwSettings.UcHwSettings.VATT2UC_DAC.val = VATT3IsUsed ? 0.0 : bestGain;
                hwSettings.UcHwSettings.VATT3UC_dB.val = VATT3IsUsed ? bestGainResponseKey : 0;
                hwSettings.UcHwSettings.VATT3UC_DAC.val = VATT3IsUsed ? bestGain : -4.5;
                // This message comes from the sweep lookup that produced bestGain; it is enqueued
                // after the settings are assigned.
                m_InternalLog.EnqueueMessage(internalMsg);

                hwSettings.UcHwSettings.UCPath.val = ConnectionOption.x1x2UCConnectAbsorptive;
                hwSettings.UcHwSettings.UCAttenPathResponse.val = IfPower - bestGainResponse.Value;
                hwSettings.UcHwSettings.UCAttenPathResponse_FrontPanel.val = IfPower - bestGainResponse.Value;
                hwSettings.UcHwSettings.UCAmpPathResponse.val = 0.0;
                hwSettings.UcHwSettings.UCAmpPathResponse_FrontPanel.val = 0.0;
            }
        }
    }
}
