/*
 * Builds the configuration for an upconvert or downconvert path and derives a result set from
 * calibration data: LO and IF frequencies, flatness-table indices, calibration temperatures and LO
 * hardware settings. The config constructor asks the IF channel for a frequency plan and a
 * calibration block, maps the plan's RF centre frequency to a channel index, and loads a
 * CalFileLibrary from the block. E7770CompensatorResult then reads that config and queries the
 * library for each value. Each value sits in a CompensatorResult, so a caller can override a
 * computed value after construction. Library messages go into the library's internal message log.
 */
using System;
using Keysight.UXM.Platform.CIU;
using Keysight.UXM.Platform.CIU.FileIo;
using System.Collections.Generic;
using E7770CalFileLibrary.ErrorQueue;
using System.Linq;

namespace E7770CalFileLibrary.Compensation
{
	public class E7770CompensatorConfig
	{
		/// <summary>
		/// Maps the plan's RF centre frequency in MHz to a 1-based channel index, in 800 MHz steps
		/// from 6000 to 12400. The lookup uses exact double keys, so a centre frequency that is not
		/// one of these nine keys throws KeyNotFoundException in the constructor.
		/// </summary>
		private readonly Dictionary<double, int> ChannelIndeces = new Dictionary<double, int>{
			{6000.0, 1},
			{6800.0, 2},
			{7600.0, 3},
			{8400.0, 4},
			{9200.0, 5},
			{10000.0, 6},
			{10800.0, 7},
			{11600.0, 8},
			{12400.0, 9}
		};

		/// <summary>
		/// The IF channel supplies both the frequency plan and the raw calibration block that the
		/// constructor reads.
		/// </summary>
		protected ICIUDUTIFChannel DutIFChannel;

        public uint FrequencyMHz { get; protected set; }

        public int ChannelIndex { get; protected set; }

		// LO freq etc
		public IFrequencyPlan FrequencyPlan { get; protected set; }

		public SystemSetup SystemSetup { get; protected set; }

		public Connector OutputPort { get; protected set; }

		public bool IsUpconvert { get; protected set; }

		/// <summary>
		/// The constructor sets this to 12, but it has a public setter, so callers can change it
		/// after construction.
		/// </summary>
		public double CrestFactorAdjustment { get; set; }

		/// <summary>
		/// Public field that is filled in the constructor. E7770CompensatorResult draws its
		/// calibration lookups and its message log from this object.
		/// </summary>
		public CalFileLibrary CalFiles = null;

		/// <summary>
		/// Steps run in a fixed order. The frequency plan must be fetched before ChannelIndex can
		/// be looked up, and the cal library is built last. IsUpconvert stays false here until a
		/// subclass constructor sets it.
		/// </summary>
		public E7770CompensatorConfig(ICIUDUTIFChannel dutIFChannel, string serial, LibraryType calLibraryType, uint frequencyMHz, SystemSetup systemSetup, Connector outputPort)
		{
			DutIFChannel = dutIFChannel;

			FrequencyMHz = frequencyMHz;

			SystemSetup = systemSetup;
			OutputPort = outputPort;

			// The returned plan supplies the RF centre frequency used for the channel index, and
			// the LO and IF frequencies that E7770CompensatorResult copies later.
			DutIFChannel.GetFrequencyPlanInformation(FrequencyMHz, out var plan);
			FrequencyPlan = plan;

			// For example, a plan with RFCentreFrequencyMHz 8400.0 gives channel 4, and 12400.0
			// gives channel 9.
			ChannelIndex = ChannelIndeces[plan.RFCentreFrequencyMHz];

			// A requested frequency in the half-open range [8800, 8900) MHz forces channel 4,
			// whatever the table lookup returned. For example, 8850 gives 4 and 8900 keeps the
			// looked-up index. The lookup above still runs first, so a centre frequency missing
			// from the table throws even in this range.
			if (frequencyMHz >= 8800 && frequencyMHz < 8900)
			{
				ChannelIndex = 4;
			}
			CrestFactorAdjustment = 12;

			// The same library type and calibration block are passed to Initialize and then to
			// DetectAndApplyCalFileFormat. Initialize must run before the format detection.
			DutIFChannel.GetCalibrationData(out var calBlock);
			CalFiles = new CalFileLibrary();
			CalFiles.Initialize(calLibraryType, calBlock, false);
			CalFiles.DetectAndApplyCalFileFormat(calLibraryType, calBlock, false);
		}
	}

	/// <summary>
	/// Upconvert configuration. The shortest constructor defaults to the Production library type.
	/// The middle one takes the serial from channelCard.ParentChannelCard.Serial and uses
	/// SystemSetup.Andromeda. All of them end in the full constructor.
	/// </summary>
	public class E7770UCCompensatorConfig : E7770CompensatorConfig
	{
		/// <summary>
		/// Used exclusively for knowing the expected STIM output power when in sensor mode
		/// </summary>
		public double ExpectedOutputPower { get; protected set; }

		public E7770UCCompensatorConfig(ICIUDUTIFChannel channelCard, Connector outputPort, uint frequencyMHz, double expectedOutputPower) : 
			this(channelCard, LibraryType.Production, frequencyMHz, outputPort, expectedOutputPower) {}

		public E7770UCCompensatorConfig(ICIUDUTIFChannel channelCard, LibraryType calLibraryType, uint frequencyMHz, Connector outputPort, double expectedOutputPower) :
			this(channelCard, channelCard.ParentChannelCard.Serial, calLibraryType, frequencyMHz, SystemSetup.Andromeda, outputPort, expectedOutputPower) { }

		/// <summary>
		/// The base constructor runs first, so the frequency plan and cal files are already loaded
		/// when IsUpconvert and ExpectedOutputPower are set.
		/// </summary>
		public E7770UCCompensatorConfig(ICIUDUTIFChannel channelCard, string serial, LibraryType calLibraryType, uint frequencyMHz, SystemSetup systemSetup, Connector outputPort, double expectedOutputPower) : base(channelCard, serial, calLibraryType, frequencyMHz, systemSetup, outputPort)
		{
			IsUpconvert = true;
			ExpectedOutputPower = expectedOutputPower;
		}
	}

	/// <summary>
	/// Downconvert configuration, with the same constructor chain as the upconvert class. It adds
	/// the expected input power and a UXM input power that defaults to -20.
	/// </summary>
	public class E7770DCCompensatorConfig : E7770CompensatorConfig
	{
		/// <summary>
		/// Used exclusively for knowing the expected OSC input power when in sensor mode
		/// </summary>
		public double ExpectedInputPower { get; protected set; }

		/// <summary>
		/// Used exclusively for knowing the UXM IF input power gain offset when in sensor mode
		/// </summary>
		public double UXMInputPower { get; protected set; }

		/// <summary>
		/// The -20.0f literal is exactly representable, so widening it to double gives exactly -20.
		/// </summary>
		public E7770DCCompensatorConfig(ICIUDUTIFChannel channelCard, Connector outputPort, uint frequencyMHz, double expectedInputPower, double uxmInputPower = -20.0f) : 
			this(channelCard, LibraryType.Production, frequencyMHz, outputPort, expectedInputPower, uxmInputPower) { }

		public E7770DCCompensatorConfig(ICIUDUTIFChannel channelCard, LibraryType calLibraryType, uint frequencyMHz, Connector outputPort, double expectedInputPower, double uxmInputPower = -20.0f) :
			this(channelCard, channelCard.ParentChannelCard.Serial, calLibraryType, frequencyMHz, SystemSetup.Andromeda, outputPort, expectedInputPower, uxmInputPower) { }

		public E7770DCCompensatorConfig(ICIUDUTIFChannel channelCard, string serial, LibraryType calLibraryType, uint frequencyMHz, SystemSetup systemSetup, Connector outputPort, double expectedInputPower, double uxmInputPower = -20.0f) : base(channelCard, serial, calLibraryType, frequencyMHz, systemSetup, outputPort)
		{
			IsUpconvert = false;
			ExpectedInputPower = expectedInputPower;
			UXMInputPower = uxmInputPower;
		}
	}

	/// <summary>
	/// Holds a computed value and an optional override. Both start as default(T). Once an override
	/// is set, Val always returns it. Later writes to Val still update the stored value but are not
	/// visible through Val.
	/// </summary>
	public class CompensatorResult<T>
	{
        private T m_value;
        private T m_override;
        private bool m_hasOverride;

        public CompensatorResult()
        {
            m_value = default(T);
            m_override = default(T);
            m_hasOverride = false;
        }

		/// <summary>
		/// Get or set the result
		/// </summary>
        public T Val
		{
			get
			{
				if (m_hasOverride)
				{
					return m_override;
				}
				else
				{
					return m_value;
				}
			}
			set
			{
				m_value = value;
			}
		}

		/// <summary>
		/// You can only set an overriden result
		/// </summary>
        public T Over
        {
            // Write-only. No member clears m_hasOverride, so an override lasts for the life of the
            // object.
            set
            {
                m_override = value;
                m_hasOverride = true;
            }
        }
	}

	/// <summary>
	/// Each public property reads through a CompensatorResult, and its _Override setter replaces
	/// what the getter returns. The constructor fills values through the normal setters, so an
	/// override set on the built object always wins over the computed value.
	/// </summary>
	public class E7770CompensatorResult : IE7770CompensatorResult
	{
        /// <summary>
        /// Refers to the cal library's InternalMessageLog queue, so messages queued here are added
        /// to that library's log.
        /// </summary>
        protected MessageQueue m_InternalLog;

        private readonly CompensatorResult<E7770HwSettings> m_hwSettings = new CompensatorResult<E7770HwSettings>();
        public E7770HwSettings hwSettings
        {
            get
            {
                return m_hwSettings.Val;
            }
            set
            {
                m_hwSettings.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public E7770HwSettings hwSettings_Override
        {
            set
            {
                m_hwSettings.Over = value;
            }
        }

        private readonly CompensatorResult<double> m_LOFreq = new CompensatorResult<double>();
        public double LOFreq
        {
            get
            {
                return m_LOFreq.Val;
            }
            set
            {
                m_LOFreq.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public double LOFreq_Override
        {
            set
            {
                m_LOFreq.Over = value;
            }
        }

        private readonly CompensatorResult<int> m_Channel = new CompensatorResult<int>();
        public int Channel
        {
            get
            {
                return m_Channel.Val;
            }
            set
            {
                m_Channel.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public int Channel_Override
        {
            set
            {
                m_Channel.Over = value;
            }
        }

        private readonly CompensatorResult<double> m_IFFreq = new CompensatorResult<double>();
        public double IFFreq
        {
            get
            {
                return m_IFFreq.Val;
            }
            set
            {
                m_IFFreq.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public double IFFreq_Override
        {
            set
            {
                m_IFFreq.Over = value;
            }
        }

        private readonly CompensatorResult<int> m_IFFreqIndex = new CompensatorResult<int>();
        public int IFFreqIndex
        {
            get
            {
                return m_IFFreqIndex.Val;
            }
            set
            {
                m_IFFreqIndex.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public int IFFreqIndex_Override
        {
            set
            {
                m_IFFreqIndex.Over = value;
            }
        }

        private readonly CompensatorResult<double> m_IFActualFreq = new CompensatorResult<double>();
        public double IFActualFreq
        {
            get
            {
                return m_IFActualFreq.Val;
            }
            set
            {
                m_IFActualFreq.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public double IFActualFreq_Override
        {
            set
            {
                m_IFActualFreq.Over = value;
            }
        }

        private readonly CompensatorResult<int> m_IFActualFreqIndex = new CompensatorResult<int>();
        public int IFActualFreqIndex
        {
            get
            {
                return m_IFActualFreqIndex.Val;
            }
            set
            {
                m_IFActualFreqIndex.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public int IFActualFreqIndex_Override
        {
            set
            {
                m_IFActualFreqIndex.Over = value;
            }
        }

        private readonly CompensatorResult<double> m_CalTemperatureAtStart = new CompensatorResult<double>();
        public double CalTemperatureAtStart
        {
            get
            {
                return m_CalTemperatureAtStart.Val;
            }
            set
            {
                m_CalTemperatureAtStart.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public double CalTemperatureAtStart_Override
        {
            set
            {
                m_CalTemperatureAtStart.Over = value;
            }
        }

        private readonly CompensatorResult<double> m_CalTemperatureAtEnd = new CompensatorResult<double>();
        public double CalTemperatureAtEnd
        {
            get
            {
                return m_CalTemperatureAtEnd.Val;
            }
            set
            {
                m_CalTemperatureAtEnd.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public double CalTemperatureAtEnd_Override
        {
            set
            {
                m_CalTemperatureAtEnd.Over = value;
            }
        }

        private readonly CompensatorResult<double> m_CableAlignmentRefPower = new CompensatorResult<double>();
        public double CableAlignmentRefPower
        {
            get
            {
                return m_CableAlignmentRefPower.Val;
            }
            set
            {
                m_CableAlignmentRefPower.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public double CableAlignmentRefPower_Override
        {
            set
            {
                m_CableAlignmentRefPower.Over = value;
            }
        }

        private readonly CompensatorResult<double> m_TargetCableAlignementDetectorReading = new CompensatorResult<double>();
        public double CableAlignmentTarget
        {
            get
            {
                return m_TargetCableAlignementDetectorReading.Val;
            }
            set
            {
                m_TargetCableAlignementDetectorReading.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public double CableAlignmentTarget_Override
        {
            set
            {
                m_TargetCableAlignementDetectorReading.Over = value;
            }
        }

        private readonly CompensatorResult<double> m_TargetCableAlignmentPathGain = new CompensatorResult<double>();
        public double CableAlignmentPathGain
        {
            get
            {
                return m_TargetCableAlignmentPathGain.Val;
            }
            set
            {
                m_TargetCableAlignmentPathGain.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public double CableAlignmentPathGain_Override
        {
            set
            {
                m_TargetCableAlignmentPathGain.Over = value;
            }
        }

        /// <summary>
        /// This and the other cable-alignment values, except the reference power, are not assigned
        /// by the constructor. They read as default until a caller sets them or overrides them.
        /// </summary>
        private readonly CompensatorResult<ConnectionOption> m_CableAlignmentPath = new CompensatorResult<ConnectionOption>();
        public ConnectionOption CableAlignmentPath
        {
            get
            {
                return m_CableAlignmentPath.Val;
            }
            set
            {
                m_CableAlignmentPath.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public ConnectionOption CableAlignmentPath_Override
        {
            set
            {
                m_CableAlignmentPath.Over = value;
            }
        }

        private readonly CompensatorResult<Connector> m_CableAlignmentOutput = new CompensatorResult<Connector>();
        public Connector CableAlignmentOutputConnector
        {
            get
            {
                return m_CableAlignmentOutput.Val;
            }
            set
            {
                m_CableAlignmentOutput.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public Connector CableAlignmentOutputConnector_Override
        {
            set
            {
                m_CableAlignmentOutput.Over = value;
            }
        }

        private readonly CompensatorResult<ABUSMeasurements> m_CableAlignmentDetector = new CompensatorResult<ABUSMeasurements>();
        public ABUSMeasurements CableAlignmentDetector
        {
            get
            {
                return m_CableAlignmentDetector.Val;
            }
            set
            {
                m_CableAlignmentDetector.Val = value;
            }
        }
        /// <summary>
        /// When overriden, will not lookup
        /// </summary>
        public ABUSMeasurements CableAlignmentDetector_Override
        {
            set
            {
                m_CableAlignmentDetector.Over = value;
            }
        }

        /// <summary>
        /// Everything is computed from the config in one pass. Frequencies and channel come first,
        /// because the flatness lookup and the LO settings are keyed by Channel. Each library call
        /// reports through an out message, which is queued right after the call.
        /// </summary>
        public E7770CompensatorResult(E7770CompensatorConfig config)
		{
			m_InternalLog = config.CalFiles.InternalMessageLog;
			IInternalMessage msg;

			LOFreq = config.FrequencyPlan.LOFrequencyMHz;

			IFFreq = config.FrequencyPlan.IFFrequencyMHz;
			// This is the LO frequency minus the requested frequency. For example, LO 15000 and
			// FrequencyMHz 8400 give IFActualFreq 6600. IFFreq, by contrast, is taken as the plan
			// reports it.
			IFActualFreq = (config.FrequencyPlan.LOFrequencyMHz - config.FrequencyMHz);

			Channel = config.ChannelIndex;
			// Only ArgumentOutOfRangeException is caught. If the start read succeeds and the end
			// read throws, the catch still sets both temperatures to 20.
			try
			{
				CalTemperatureAtStart = config.CalFiles.MiscInfo.GetCalTemperature(true, out msg);
				// EnqueueMessage skips a null message, so lookups that report nothing add no
				// entry.
				m_InternalLog.EnqueueMessage(msg);
				CalTemperatureAtEnd = config.CalFiles.MiscInfo.GetCalTemperature(false, out msg);
				m_InternalLog.EnqueueMessage(msg);
			}
			catch (ArgumentOutOfRangeException e)
			{
				// some cases calibration conditions could be pre-cel 5.3
				Console.WriteLine(e.ToString());

				CalTemperatureAtStart = 20.0f;
				CalTemperatureAtEnd = 20.0f;
			}
			// Fixed reference power, set the same way for every channel.
			CableAlignmentRefPower = -5.0f;

			// The returned list of flatness frequency points is used both to find the nearest
			// value and as the index base below.
			var flatnessFreqPoints = config.CalFiles.FrequencyInfo.FlatnessFreqIndexGetAll(Channel, true, out msg);
			m_InternalLog.EnqueueMessage(msg);

			// Picks the point with the smallest absolute distance. OrderBy is stable, so on a tie
			// the earlier point wins. First throws InvalidOperationException if the list is empty.
			// For example, points 100, 200 and 300 with IFFreq 240 give 200.
			var IFFreqNearest = (from p in flatnessFreqPoints select new { Value = p, Difference = Math.Abs(p - IFFreq) }).OrderBy(p => p.Difference).First().Value;
			var IFActualFreqNearest = (from p in flatnessFreqPoints select new { Value = p, Difference = Math.Abs(p - IFActualFreq) }).OrderBy(p => p.Difference).First().Value;

            // Converts the nearest value back to its zero-based position and adds 1 to make it
            // 1-based. In the example above, 200 is at position 1, so IFFreqIndex is 2. The value
            // came from the list, so FindIndex locates it.
            IFFreqIndex = flatnessFreqPoints.FindIndex(a => a == IFFreqNearest) + 1;
            IFActualFreqIndex = flatnessFreqPoints.FindIndex(a => a == IFActualFreqNearest) + 1;

			// The getter returns this same object, so the field writes below modify the stored
			// settings.
			hwSettings = new E7770HwSettings();
            var loAttenuatorSettings = config.CalFiles.AttenuatorInfo.LOAttenuatorSettingsGet(Channel, out msg);
			m_InternalLog.EnqueueMessage(msg);
			// The attenuator list must hold at least two entries. Entry 0 feeds LOAtt1 and entry 1
			// feeds LOAtt2.
			hwSettings.LOAtt1_dB.val = loAttenuatorSettings[0];
			hwSettings.LOAtt2_dB.val = loAttenuatorSettings[1];

            hwSettings.LODetTarget.val = config.CalFiles.PowerInfo.LoDetectorValueGet(Channel, out msg);
			m_InternalLog.EnqueueMessage(msg);

            // Both backoff lookups use the LOAtt control and take no channel. They differ only in
            // the two flags: true,false for LOAtt1 and false,true for LOAtt2.
            hwSettings.LOAtt1_P1dBBackoff.val = config.CalFiles.AttenuatorInfo.P1dBBackoffGet(UpDownPowerGainControl.LOAtt, out msg, true, false);
			m_InternalLog.EnqueueMessage(msg);
            hwSettings.LOAtt2_P1dBBackoff.val = config.CalFiles.AttenuatorInfo.P1dBBackoffGet(UpDownPowerGainControl.LOAtt, out msg, false, true);
			m_InternalLog.EnqueueMessage(msg);
            hwSettings.LOPower.val = config.CalFiles.PowerInfo.LoPowerGet(Channel, out msg);
			m_InternalLog.EnqueueMessage(msg);
		}

	}
}
