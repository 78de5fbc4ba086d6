using E7770CalFileLibrary;
using E7770CalFileLibrary.ErrorQueue;
using E7770CalFileLibrary.Interface;

using Keysight.UXM.Platform.CIU;

namespace E7770CalFileLibrary.Compensation
{
    /// <summary>
    /// Data structure for storing intermediary results obtained when applying power compensation.
    /// </summary>
    public interface IE7770CompensatorResult
    {
        /// <summary>
        /// The Channel of the current settings.
        /// </summary>
        int Channel { get; set; }
        /// <summary>
        /// The LO Frequency of the current settings.
        /// </summary>
        double LOFreq { get; set; }
        /// <summary>
        /// The IF Frequency of the current settings.
        /// </summary>
        double IFFreq { get; set; }
        /// <summary>
        /// The IF Frequency index of the current settings.
        /// </summary>
        int IFFreqIndex { get; set; }
        /// <summary>
        /// The closest IF Frequency measured in the calibration and used in applying compensation.
        /// </summary>
        double IFActualFreq { get; set; }
        /// <summary>
        /// The corresponding frequency index for IFActualFreq.
        /// </summary>
        int IFActualFreqIndex { get; set; }
        /// <summary>
        /// Temperature of the E7905 at the start of the calibration.
        /// </summary>
        double CalTemperatureAtStart { get; set; }
        /// <summary>
        /// Temperature of the E7905 at the end of the calibration.
        /// </summary>
        double CalTemperatureAtEnd { get; set; }
    }
}
