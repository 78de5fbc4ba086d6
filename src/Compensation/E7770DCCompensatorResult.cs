using System;
using System.Linq;

using E7770CalFileLibrary;
using E7770CalFileLibrary.ErrorQueue;

using Keysight.UXM.Platform.CIU;


namespace E7770CalFileLibrary.Compensation
{
    /// <summary>
    /// Data structure for storing intermediary results obtained when applying power compensation for the E7770
    /// for the downconversion path test.
    /// </summary>
    public class E7770DCCompensatorResult : E7770CompensatorResult
    {
        /// <summary>
        /// The measured RF Power for the center frequency for the current options of specific strain, digitizer,
        /// and LO frequency.
        /// </summary>
        public double RfPower { get { return m_RfPower.Val; } set { m_RfPower.Val = value; } }

        /// <summary>
        /// Method for storing an override value in case the calibration data does not have a valid
        /// RF Power value at the current system settings. Using an override does not save the value
        /// to the calibration block, it will only be used temporarily.
        /// </summary>
        public double RfPower_Override { set { m_RfPower.Over = value; } }
        private CompensatorResult<double> m_RfPower = new CompensatorResult<double>();

        /// <summary>
        /// Constructor for the results of applying power compensation in the the DC test for the E7770.
        /// </summary>
        /// <param name="config">
        /// The configuration object being used to apply compensation.
        /// </param>
        public E7770DCCompensatorResult(E7770DCCompensatorConfig config) : base(config)
        {
            IInternalMessage internalMsg = null;
            // The RF power is a fixed level of 5 reduced by the crest factor adjustment; unlike
            // the UC result, it does not come from calibration data.
            RfPower = 5 - config.CrestFactorAdjustment;

            CableAlignmentDetector = ABUSMeasurements.InputIFDetector;
            CableAlignmentOutputConnector = Connector.IfOutputConnector;
            CableAlignmentPath = ConnectionOption.x1x2IFConnect;

            double cableAlignRef = 0.0;
            double cableAlignGain = 0.0;

            Console.WriteLine("Getting cable align data for: ");
            Console.WriteLine("Channel " + Channel);
            Console.WriteLine("IFActualFreqIndex " + IFActualFreqIndex);

            try
            {
                config.CalFiles.PowerInfo.CableAlignDetectorReferenceGet(Channel, false, IFActualFreqIndex, out cableAlignRef, out cableAlignGain, out internalMsg);
                m_InternalLog.EnqueueMessage(internalMsg);
            }
            catch (System.ArgumentOutOfRangeException exception)
            {
                cableAlignGain = 0.0;
                cableAlignRef = 0.0;
                m_InternalLog.EnqueueMessage(new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, null, 0, 0, 0, 0, exception.ToString()));
            }

            Console.WriteLine("Cable Align Target: " + cableAlignRef);
            Console.WriteLine("Cable Align Path Gain: " + cableAlignGain);

            CableAlignmentTarget = cableAlignRef;
            CableAlignmentPathGain = cableAlignGain;

            hwSettings.DcHwSettings.VATT1DC_dB.val = 0;

            hwSettings.DcHwSettings.VATT2DC_dB.val = 0;

            hwSettings.DcHwSettings.VATT3DC_dB.val = 0;

            // VATT4 is fixed at 23 dB. It is set again after the backoff lookups, which leaves the
            // value unchanged.
            hwSettings.DcHwSettings.VATT4DC_dB.val = 23;

            hwSettings.DcHwSettings.VATT1DC_P1dBBackoff.val = config.CalFiles.AttenuatorInfo.P1dBBackoffGet(UpDownPowerGainControl.VATT1DC_dB, out internalMsg);
            m_InternalLog.EnqueueMessage(internalMsg);

            hwSettings.DcHwSettings.VATT2DC_P1dBBackoff.val = config.CalFiles.AttenuatorInfo.P1dBBackoffGet(UpDownPowerGainControl.VATT2DC_dB, out internalMsg);
            m_InternalLog.EnqueueMessage(internalMsg);

            hwSettings.DcHwSettings.VATT3DC_P1dBBackoff.val = config.CalFiles.AttenuatorInfo.P1dBBackoffGet(UpDownPowerGainControl.VATT3DC_dB, out internalMsg);
            m_InternalLog.EnqueueMessage(internalMsg);

            hwSettings.DcHwSettings.VATT4DC_P1dBBackoff.val = config.CalFiles.AttenuatorInfo.P1dBBackoffGet(UpDownPowerGainControl.VATT4DC_dB, out internalMsg);
            m_InternalLog.EnqueueMessage(internalMsg);

            hwSettings.DcHwSettings.VATT4DC_dB.val = 23;

            // For example, with a UXM input of -20 and an expected input of 0, the required gain
            // is -20, and the entry whose response is closest to 20 is chosen.
            var requiredGain = config.UXMInputPower - config.ExpectedInputPower;

            var responses = config.CalFiles.AttenuatorInfo.AttenPathDCResponseGetAttenuationSweep(Channel, IFActualFreqIndex + 2, config.OutputPort, out internalMsg);
            m_InternalLog.EnqueueMessage(internalMsg);
            // Only the entry at position 90 is dropped, so the sweep must hold at least 91 entries
            // or RemoveRange throws. Every entry after position 90 shifts down by one, so the
            // index found below refers to the shortened list.
            responses.RemoveRange(90, 1);
            var bestGain = responses.OrderBy(item => Math.Abs(-requiredGain - item)).First();
            // FindIndex returns the first entry with an exactly equal value, so when responses
            // contain duplicates, the lowest index among them is used.
            var index = responses.FindIndex(item => item == bestGain);
            var gains = config.CalFiles.AttenuatorInfo.AttenPathDCResponseGetFrequencySweep(Channel, index,
                config.OutputPort, out internalMsg);
            m_InternalLog.EnqueueMessage(internalMsg);

            // The frequency sweep for the chosen index must hold at least three values, which
            // become the DAC settings for VATT1, VATT2 and VATT3 in that order.
            hwSettings.DcHwSettings.VATT1DC_DAC.val = gains[0];
            hwSettings.DcHwSettings.VATT2DC_DAC.val = gains[1];
            hwSettings.DcHwSettings.VATT3DC_DAC.val = gains[2];
            // The response is the negated difference between the calibrated output and the
            // expected input. For example, a calibrated output of -18 with an expected input of 0
            // gives 18. The front panel value uses the RFInput connector instead.
            hwSettings.DcHwSettings.DCAttenPathResponse.val = (config.CalFiles.AttenuatorInfo.AttenPathDCResponseGet(Channel, IFActualFreqIndex, index,
                Connector.OutputConnector, out internalMsg) - config.ExpectedInputPower) * -1;
            m_InternalLog.EnqueueMessage(internalMsg);
            hwSettings.DcHwSettings.DCAttenPathResponse_FrontPanel.val = (config.CalFiles.AttenuatorInfo.AttenPathDCResponseGet(Channel, IFActualFreqIndex, index,
                Connector.RFInput, out internalMsg) - config.ExpectedInputPower) * -1;
            m_InternalLog.EnqueueMessage(internalMsg);
        }
    }
}
