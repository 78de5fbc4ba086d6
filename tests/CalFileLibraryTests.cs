using System;
using System.IO;
using System.Linq;
using System.Reflection;
using E7770CalFileLibrary.ErrorQueue;
using E7770CalFileLibrary.Interface;
using Xunit;

namespace E7770CalFileLibrary.Tests
{
    public class CalFileLibraryTests : CalibrationTestBase
    {
        [Fact] // Job 1
        public void InitializeGivesPlainHandlersForProductionAndExHandlersForDebugOnTheDevice()
        {
            var production = new CalFileLibrary();
            // This is a second library over the same flash, this time of type Production.
            production.Initialize(LibraryType.Production, Storage);
            var productionHandlers = new IStoreCalFiles[] { production.AttenuatorInfo, production.FrequencyInfo, production.PowerInfo, production.MiscInfo };

            Assert.All(productionHandlers, handler => Assert.False(handler is IStoreCalFilesEx));
            // Handlers casts each of the base library's handlers to IStoreCalFilesEx, so this
            // check would throw if the Debug handlers were plain.
            Assert.All(Handlers, Assert.NotNull);

            production.PowerInfo.LoPowerSet(2, 7.5, out msg);
            // Channel 2's value is the second 8-byte double of CUSTIF_LO_POWER, and the Debug
            // library reads it back from the same file.
            Assert.Equal(7.5, BitConverter.ToDouble(File.ReadAllBytes(Path.Combine(FlashFolder, "CUSTIF_LO_POWER")), 8));
            Assert.Equal(7.5, Library.PowerInfo.LoPowerGet(2, out msg));
        }

        [Fact] // Job 2
        public void FormatDetectionGivesV1LegacyOrUnknown()
        {
            Library.DetectAndApplyCalFileFormat(LibraryType.Debug, Storage);
            // The flash is empty and holds no format record, so the version is Unknown.
            Assert.Equal(CalFileFormatVersion.Unknown, Library.FormatVersion);

            Library.MiscInfo.SetTimestamp(20240131, out msg);
            Library.MiscInfo.WriteCalFileFormatVersion(20240131, out msg);
            Library.DetectAndApplyCalFileFormat(LibraryType.Debug, Storage);
            Assert.Equal(CalFileFormatVersion.V1, Library.FormatVersion);
            // Under Debug, V1 keeps the Ex attenuator handler.
            Assert.True(Library.AttenuatorInfo is IStoreCalFilesEx);

            Library.MiscInfo.WriteCalFileFormatVersion(20230131, out msg);
            var legacy = new CalFileLibrary();
            legacy.Initialize(LibraryType.Debug, Storage);
            legacy.DetectAndApplyCalFileFormat(LibraryType.Debug, Storage);
            // A new library detects the older record as Legacy; its attenuator handler is plain
            // even under Debug, while PowerInfo stays Ex.
            Assert.Equal(CalFileFormatVersion.Legacy, legacy.FormatVersion);
            Assert.False(legacy.AttenuatorInfo is IStoreCalFilesEx);
            Assert.True(legacy.PowerInfo is IStoreCalFilesEx);
        }

        [Fact] // Job 3
        public void GetStorageClassFindsTheOwningHandlerAndLogsAnUnknownName()
        {
            // Channel-prefixed names such as CH9_... map to the handler of their table.
            Assert.Same(Library.AttenuatorInfo, Library.GetStorageClass("CH9_CUSTIF_DC_ATTEN_RESPONSE_TXRX"));
            Assert.Same(Library.FrequencyInfo, Library.GetStorageClass("CUSTIF_DC_FLATNESS_FREQ_INDEX"));
            Assert.Same(Library.PowerInfo, Library.GetStorageClass("CUSTIF_LO_POWER"));
            Assert.Same(Library.MiscInfo, Library.GetStorageClass("CAL_TIMESTAMP"));
            Assert.Equal("PowerInfo", Library.GetStorageClassType("CUSTIF_LO_POWER").Name);
            Assert.Equal("AttenuatorInfoV1", Library.GetStorageClassType("ATTEN_P1DB_BACKOFF").Name);
            Assert.True(Library.InternalMessageLog.IsEmpty());

            // An unknown name gives null from both calls, but only GetStorageClass logs a message.
            Assert.Null(Library.GetStorageClassType("NO_SUCH_TABLE"));
            Assert.True(Library.InternalMessageLog.IsEmpty());
            Assert.Null(Library.GetStorageClass("NO_SUCH_TABLE"));
            string message = Assert.Single(Library.InternalMessageLog.ClearQueue());
            Assert.Contains("NO_SUCH_TABLE", message);
            Assert.Contains("Could not find file in storage classes", message);
        }

        [Fact] // Job 6
        public void IsCalibrationValidAnswersByFileCountAndTimestampAge()
        {
            Assert.False(Library.IsCalibrationValid(1, out string message));
            Assert.Equal("Insufficient number of calibration files found.", message);

            // With a zero timestamp the tables exist, but the calibration counts as expired.
            WriteZeroCalibration(0);
            Assert.True(Library.IsCalibrationValid(1, out message));
            Assert.Equal("Warning: Calibration has expired or timestamp file missing.", message);

            File.Delete(Path.Combine(FlashFolder, "CAL_TIMESTAMP"));
            Assert.True(Library.IsCalibrationValid(1, out message));
            Assert.Equal("Warning: Calibration has expired or timestamp file missing.", message);

            // 367 days old is expired, 340 days old warns of expiry within a month, and 10 days
            // old is valid.
            Library.MiscInfo.SetTimestamp(Timestamp(DateTime.Today.AddDays(-367)), out msg);
            Assert.True(Library.IsCalibrationValid(1, out message));
            Assert.Equal("Warning: Calibration has expired or timestamp file missing.", message);

            Library.MiscInfo.SetTimestamp(Timestamp(DateTime.Today.AddDays(-340)), out msg);
            Assert.True(Library.IsCalibrationValid(1, out message));
            Assert.Equal("Warning: Calibration will expire in a month.", message);

            Library.MiscInfo.SetTimestamp(Timestamp(DateTime.Today.AddDays(-10)), out msg);
            Assert.True(Library.IsCalibrationValid(1, out message));
            Assert.Equal("Calibration valid.", message);
        }

        [Fact] // Job 7
        public void LibraryVersionIsTheFileVersionOfTheLibraryAssembly()
        {
            string version = typeof(CalFileLibrary).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
            Assert.Equal(version, CalFileLibrary.LibraryVersion);
        }

        [Fact] // Job 8
        public void MessageQueueCountsAndDrainsFullMessages()
        {
            var queue = new MessageQueue();
            var first = new GeneralInternalMessage("TypeA", "MethodA", "FILE_A", 2, 3, 1, 0, "first");
            // A null type, file and text are all accepted.
            var second = new GeneralInternalMessage(null, "MethodB", null, 0, 0, 0, 0, null);

            queue.EnqueueMessage(first);
            // A null message is dropped, so the count is 2.
            queue.EnqueueMessage(null);
            queue.EnqueueMessage(second);

            Assert.Equal(2, queue.Length());
            Assert.False(queue.IsEmpty());
            // ClearQueue returns full messages in queue order and empties the queue.
            Assert.Equal(new[] { first.GetFullMessage(), second.GetFullMessage() }, queue.ClearQueue());
            Assert.Contains("method MethodA of type: TypeA, at File: FILE_A (Max columns,rows: 2,3) at Column,Row: 1,0", first.GetFullMessage());
            Assert.True(queue.IsEmpty());
            Assert.Empty(queue.ClearQueue());
        }
    }
}
