/*
 * Declares power calibration accessors: LO power and detector values per channel, a target power
 * keyed by SystemSetup, and cable-align detector references keyed by channel and isUpconvert. Each
 * method reports through an out IInternalMessage.
 */
using E7770CalFileLibrary.ErrorQueue;
using System;
using System.Collections.Generic;

namespace E7770CalFileLibrary.Interface
{
    public interface IProvidePowerInfo : IStoreCalFiles
    {
        void LoPowerSet(int channel, double value, out IInternalMessage errorMessage);
        double LoPowerGet(int channel, out IInternalMessage errorMessage);
        void LoDetectorValueSet(int channel, double value, out IInternalMessage errorMessage);
        double LoDetectorValueGet(int channel, out IInternalMessage errorMessage);
        void TargetPowerSet(SystemSetup systemSetup, double value, out IInternalMessage errorMessage);
        double TargetPowerGet(SystemSetup systemSetup, out IInternalMessage errorMessage);
        /// <summary>
        /// Readings and gains are passed as two separate lists. The single Get returns one reading
        /// and one gain for a frequencyIndex, and GetAll returns both lists.
        /// </summary>
        void CableAlignDetectorReferenceSet(int channel, Boolean isUpconvert, List<double> detectorReadings, List<double> gains, out IInternalMessage errorMessage);
        void CableAlignDetectorReferenceGet(int channel, Boolean isUpconvert, int frequencyIndex, out double detectorReading, out double gain, out IInternalMessage errorMessage);
        void CableAlignDetectorReferenceGetAll(int channel, Boolean isUpconvert, out List<double> detectorReadings, out List<double> gains, out IInternalMessage errorMessage);
    }
}
