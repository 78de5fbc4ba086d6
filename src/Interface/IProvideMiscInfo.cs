/*
 * Declares miscellaneous cal-file accessors for a timestamp, calibration temperatures, a
 * temperature time index and the file format version, each reporting through an out
 * IInternalMessage.
 */
using E7770CalFileLibrary.ErrorQueue;
using System;

namespace E7770CalFileLibrary.Interface
{
    public interface IProvideMiscInfo : IStoreCalFiles
    {
        double GetTimestamp(out IInternalMessage errorMessage);
        void SetTimestamp(double timestamp, out IInternalMessage errorMessage);
        /// <summary>
        /// Two overload pairs address temperatures in different ways: by an atCalStart flag here,
        /// or by row number below.
        /// </summary>
        double GetCalTemperature(Boolean atCalStart, out IInternalMessage errorMessage);
        void SetCalTemperature(Boolean atCalStart, double data, out IInternalMessage errorMessage);
        double GetCalTemperature(int row, out IInternalMessage errorMessage);
        void SetCalTemperature(int row, double data, out IInternalMessage errorMessage);
        int GetCalTemperatureTimeIndex(out IInternalMessage errorMessage);
        void SetCalTemperatureTimeIndex(int index, out IInternalMessage errorMessage);
        /// <summary>
        /// Returns the format version and a timestamp together, while the writer below takes only a
        /// timestamp.
        /// </summary>
        void GetCalFileFormatVersion(out CalFileFormatVersion CalFileVersion, out double TimeStamp, out IInternalMessage errorMessage);
        void WriteCalFileFormatVersion(double TimeStamp, out IInternalMessage errorMessage);
    }
}
