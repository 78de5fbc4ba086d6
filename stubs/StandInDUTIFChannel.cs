// Stand-in for the instrument's DUT IF channel: it hands back the calibration storage it was given,
// a channel card with the given serial, and a frequency plan whose RF centre is the nearest one on
// the 800 MHz grid from 6000 to 12400 MHz, with LO = centre + IF.
using System;
using Keysight.UXM.Platform.CIU.FileIo;

namespace Keysight.UXM.Platform.CIU
{
    public class StandInDUTIFChannel : ICIUDUTIFChannel
    {
        private readonly ICIUChannelCalibration calibration;
        private readonly double ifFrequencyMHz;

        public ICIUChannelCard ParentChannelCard { get; private set; }

        public StandInDUTIFChannel(ICIUChannelCalibration calibration, string serial, double ifFrequencyMHz)
        {
            this.calibration = calibration;
            this.ifFrequencyMHz = ifFrequencyMHz;
            ParentChannelCard = new ChannelCard(serial);
        }

        public void GetCalibrationData(out ICIUChannelCalibration calibration)
        {
            calibration = this.calibration;
        }

        public void GetFrequencyPlanInformation(uint frequencyMHz, out IFrequencyPlan plan)
        {
            double centre = 6000 + 800 * Math.Min(8, Math.Max(0, Math.Round((frequencyMHz - 6000.0) / 800)));
            plan = new FrequencyPlan(centre, centre + ifFrequencyMHz, ifFrequencyMHz);
        }

        private class ChannelCard : ICIUChannelCard
        {
            public string Serial { get; private set; }

            public ChannelCard(string serial)
            {
                Serial = serial;
            }
        }

        private class FrequencyPlan : IFrequencyPlan
        {
            public double RFCentreFrequencyMHz { get; private set; }
            public double LOFrequencyMHz { get; private set; }
            public double IFFrequencyMHz { get; private set; }

            public FrequencyPlan(double rfCentreFrequencyMHz, double loFrequencyMHz, double ifFrequencyMHz)
            {
                RFCentreFrequencyMHz = rfCentreFrequencyMHz;
                LOFrequencyMHz = loFrequencyMHz;
                IFFrequencyMHz = ifFrequencyMHz;
            }
        }
    }
}
