/*
 * Declares per-channel frequency calibration accessors, each keyed by channel and an isUpconvert
 * flag and each returning an IInternalMessage through errorMessage.
 */
using E7770CalFileLibrary.ErrorQueue;
using System;
using System.Collections.Generic;

namespace E7770CalFileLibrary.Interface
{
    public interface IProvideFrequencyInfo : IStoreCalFiles
    {
        double ChannelDefLOGet(int channel, Boolean isUpconvert, out IInternalMessage errorMessage);
        double ChannelDefRFMinGet(int channel, Boolean isUpconvert, out IInternalMessage errorMessage);
        double ChannelDefRFMaxGet(int channel, Boolean isUpconvert, out IInternalMessage errorMessage);
        /// <summary>
        /// Writes lo, rfMin and rfMax in one call, while each of them is read back by its own
        /// getter above.
        /// </summary>
        void ChannelDefinitionSet(int channel, Boolean isUpconvert, double lo, double rfMin, double rfMax, out IInternalMessage errorMessage);
        /// <summary>
        /// Reads one entry by frequencyIndex; the GetAll and Set forms move the whole list.
        /// </summary>
        double FlatnessFreqIndexGet(int channel, Boolean isUpconvert, int frequencyIndex, out IInternalMessage errorMessage);
        List<double> FlatnessFreqIndexGetAll(int channel, Boolean isUpconvert, out IInternalMessage errorMessage);
        void FlatnessFreqIndexSet(int channel, Boolean isUpconvert, List<double> data, out IInternalMessage errorMessage);
    }
}
