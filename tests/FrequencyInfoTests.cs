/*
 * Exercises the frequency handler's channel definitions and flatness points, writing values with
 * the set methods and reading them back with the matching getters. Channels run from 1 to 9 and
 * flatness indexes from 1 to 400, and values outside these ranges throw
 * ArgumentOutOfRangeException.
 */
using System;
using E7770CalFileLibrary.Interface;
using Xunit;

namespace E7770CalFileLibrary.Tests
{
    public class FrequencyInfoTests : CalibrationTestBase
    {
        private IProvideFrequencyInfo Frequency
        {
            get { return Library.FrequencyInfo; }
        }

        [Fact] // Job 23
        public void ChannelDefinitionSetThenLoRfMinAndRfMaxGet()
        {
            // The bool keeps two separate definitions per channel, so the false write leaves the
            // true one intact.
            Frequency.ChannelDefinitionSet(2, true, 15000, 6400, 7200, out msg);
            Frequency.ChannelDefinitionSet(2, false, 14000, 6300, 7100, out msg);

            Assert.Equal((15000.0, 6400.0, 7200.0), (Frequency.ChannelDefLOGet(2, true, out msg), Frequency.ChannelDefRFMinGet(2, true, out msg), Frequency.ChannelDefRFMaxGet(2, true, out msg)));
            Assert.Equal((14000.0, 6300.0, 7100.0), (Frequency.ChannelDefLOGet(2, false, out msg), Frequency.ChannelDefRFMinGet(2, false, out msg), Frequency.ChannelDefRFMaxGet(2, false, out msg)));
            // Channel 1 was never written, so its LO reads 0.
            Assert.Equal(0, Frequency.ChannelDefLOGet(1, true, out msg));
        }

        [Fact] // Job 24
        public void FlatnessFrequencyPointsSetGetOneAndGetAll()
        {
            // Values starts i at 0, so up index 10 holds 10 and down index 400 holds 1000 + 399 =
            // 1399.
            var upPoints = Values(400, i => i + 1);
            var downPoints = Values(400, i => 1000 + i);
            Frequency.FlatnessFreqIndexSet(1, true, upPoints, out msg);
            Frequency.FlatnessFreqIndexSet(9, false, downPoints, out msg);

            Assert.Equal(10, Frequency.FlatnessFreqIndexGet(1, true, 10, out msg));
            Assert.Equal(1399, Frequency.FlatnessFreqIndexGet(9, false, 400, out msg));
            Assert.Equal(upPoints, Frequency.FlatnessFreqIndexGetAll(1, true, out msg));
            Assert.Equal(downPoints, Frequency.FlatnessFreqIndexGetAll(9, false, out msg));
        }

        [Fact]
        public void ChannelAndFrequencyIndexOutsideTheirRangesThrow()
        {
            // Channels 0 and 10 fall outside 1-9, and frequency indexes 0 and 401 fall outside
            // 1-400.
            Assert.Throws<ArgumentOutOfRangeException>(() => Frequency.ChannelDefinitionSet(0, true, 1, 2, 3, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Frequency.FlatnessFreqIndexGetAll(10, true, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Frequency.FlatnessFreqIndexGet(1, true, 0, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Frequency.FlatnessFreqIndexGet(1, true, 401, out msg));
        }
    }
}
