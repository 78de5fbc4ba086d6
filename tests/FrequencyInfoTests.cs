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

        [Fact] // Job 24
        public void FlatnessFrequencyPointsSetGetOneAndGetAll()
        {
            var upPoints = Values(400, i => i + 1);
            var downPoints = Values(400, i => 1000 + i);
            Frequency.FlatnessFreqIndexSet(1, true, upPoints, out msg);
            Frequency.FlatnessFreqIndexSet(9, false, downPoints, out msg);

            Assert.Equal(10, Frequency.FlatnessFreqIndexGet(1, true, 10, out msg));
            Assert.Equal(1399, Frequency.FlatnessFreqIndexGet(9, false, 400, out msg));
            Assert.Equal(upPoints, Frequency.FlatnessFreqIndexGetAll(1, true, out msg));
            Assert.Equal(downPoints, Frequency.FlatnessFreqIndexGetAll(9, false, out msg));
        }
    }
}
