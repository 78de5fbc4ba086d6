using E7770CalFileLibrary.Interface;
using Xunit;

namespace E7770CalFileLibrary.Tests
{
    public class PowerInfoTests : CalibrationTestBase
    {
        private IProvidePowerInfo Power
        {
            get { return Library.PowerInfo; }
        }

        [Fact] // Job 27
        public void CableAlignDetectorReferenceSetGetOnePairAndGetAll()
        {
            var readings = Values(400, i => 100 + i);
            var gains = Values(400, i => -i);
            Power.CableAlignDetectorReferenceSet(4, false, readings, gains, out msg);

            Power.CableAlignDetectorReferenceGet(4, false, 1, out double firstReading, out double firstGain, out msg);
            Power.CableAlignDetectorReferenceGet(4, false, 400, out double lastReading, out double lastGain, out msg);
            Power.CableAlignDetectorReferenceGetAll(4, false, out var allReadings, out var allGains, out msg);

            Assert.Equal((100.0, 0.0), (firstReading, firstGain));
            Assert.Equal((499.0, -399.0), (lastReading, lastGain));
            Assert.Equal(readings, allReadings);
            Assert.Equal(gains, allGains);
        }
    }
}
