/*
 * Tests the power handler's per-channel LO power and LO detector values, its target power per
 * SystemSetup, and the 400 cable alignment reading and gain pairs per channel and direction. It
 * also fixes how missing tables behave. A setter creates the missing table as zeros and returns a
 * message, the cable alignment getters read zeros, and LoPowerGet throws CIUException.
 */
using System;
using System.IO;
using E7770CalFileLibrary.Interface;
using Keysight.UXM.Platform.CIU;
using Xunit;

namespace E7770CalFileLibrary.Tests
{
    public class PowerInfoTests : CalibrationTestBase
    {
        private IProvidePowerInfo Power
        {
            get { return Library.PowerInfo; }
        }

        [Fact] // Job 25
        public void LoPowerAndLoDetectorValueSetAndGet()
        {
            Power.LoPowerSet(9, 13.25, out msg);
            Power.LoDetectorValueSet(9, 0.75, out msg);

            Assert.Equal(13.25, Power.LoPowerGet(9, out msg));
            Assert.Equal(0.75, Power.LoDetectorValueGet(9, out msg));
            // The table now exists, and channel 8's untouched entry reads 0.
            Assert.Equal(0, Power.LoPowerGet(8, out msg));
        }

        [Fact] // Job 26
        public void TargetPowerSetAndGetPerSystemSetup()
        {
            Power.TargetPowerSet(SystemSetup.Propsim, -4, out msg);
            Power.TargetPowerSet(SystemSetup.Andromeda, 2.5, out msg);

            // Each SystemSetup keeps its own target, so the second write leaves the first at -4.
            Assert.Equal(-4, Power.TargetPowerGet(SystemSetup.Propsim, out msg));
            Assert.Equal(2.5, Power.TargetPowerGet(SystemSetup.Andromeda, out msg));
        }

        [Fact] // Job 27
        public void CableAlignDetectorReferenceSetGetOnePairAndGetAll()
        {
            var readings = Values(400, i => 100 + i);
            var gains = Values(400, i => -i);
            Power.CableAlignDetectorReferenceSet(4, false, readings, gains, out msg);

            // Index 1 is the first pair (100, 0), and index 400 the last, 100 + 399 = 499 with
            // gain -399.
            Power.CableAlignDetectorReferenceGet(4, false, 1, out double firstReading, out double firstGain, out msg);
            Power.CableAlignDetectorReferenceGet(4, false, 400, out double lastReading, out double lastGain, out msg);
            Power.CableAlignDetectorReferenceGetAll(4, false, out var allReadings, out var allGains, out msg);

            Assert.Equal((100.0, 0.0), (firstReading, firstGain));
            Assert.Equal((499.0, -399.0), (lastReading, lastGain));
            Assert.Equal(readings, allReadings);
            Assert.Equal(gains, allGains);
        }

        [Fact]
        public void AMissingTableIsWrittenAsZerosAndTheMessageReturned()
        {
            // No calibration was written, so CUSTIF_LO_DRIVE does not exist yet; the setter still
            // writes the value.
            Power.LoDetectorValueSet(3, 1.5, out msg);

            Assert.NotNull(msg);
            // Instead of throwing, the message carries the CIUException type and the table's file
            // name.
            Assert.Equal(typeof(CIUException).FullName, msg.InternalExceptionType);
            Assert.Equal("CUSTIF_LO_DRIVE", msg.FileName);
            // The new file holds 9 doubles, one per channel: 9 × 8 = 72 bytes.
            Assert.Equal(9 * 8, new FileInfo(Path.Combine(FlashFolder, "CUSTIF_LO_DRIVE")).Length);
            Assert.Equal(1.5, Power.LoDetectorValueGet(3, out msg));
            // This read finds the table and returns no message, and the other channels read 0.
            Assert.Null(msg);
            Assert.Equal(0, Power.LoDetectorValueGet(4, out msg));
        }

        [Fact]
        public void MissingCableAlignTablesReadAsZerosWhileReadingAMissingValueThrows()
        {
            Power.CableAlignDetectorReferenceGet(1, true, 1, out double reading, out double gain, out msg);
            Power.CableAlignDetectorReferenceGetAll(1, false, out var readings, out var gains, out msg);

            Assert.Equal((0.0, 0.0), (reading, gain));
            Assert.Equal((400, 400), (readings.Count, gains.Count));
            // Unlike the cable alignment getters, LoPowerGet throws on a missing table.
            Assert.Throws<CIUException>(() => Power.LoPowerGet(1, out msg));
        }

        [Fact]
        public void ChannelAndFrequencyIndexOutsideTheirRangesThrow()
        {
            // Channels 10 and 0 lie outside 1-9, and cable alignment indexes 0 and 401 outside
            // 1-400.
            Assert.Throws<ArgumentOutOfRangeException>(() => Power.LoPowerSet(10, 1, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Power.CableAlignDetectorReferenceGet(1, false, 0, out _, out _, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Power.CableAlignDetectorReferenceGet(1, false, 401, out _, out _, out msg));
            Assert.Throws<ArgumentOutOfRangeException>(() => Power.CableAlignDetectorReferenceSet(0, false, Values(400, i => i), Values(400, i => i), out msg));
        }
    }
}
