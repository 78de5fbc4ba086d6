/*
 * Tests the four table handlers as whole tables: their lists of tables and names, lookup by name,
 * and zeroing, filling and fetching a table. Results are checked against file sizes in FlashFolder
 * and against the typed getters that read the same tables.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace E7770CalFileLibrary.Tests
{
    public class WholeTableTests : CalibrationTestBase
    {
        [Fact] // Job 9
        public void HandlersListAndFindTheirTables()
        {
            // In Handlers order the counts are 76, 4, 5 and 3 tables, and each handler's name list
            // follows its table list.
            Assert.Equal(new[] { 76, 4, 5, 3 }, Handlers.Select(handler => handler.GetAllCalFiles().Count));
            Assert.All(Handlers, handler => Assert.Equal(handler.GetAllCalFiles().Select(file => file.Name), handler.GetAllCalFileNames()));
            Assert.Equal(new[] { "CAL_TIMESTAMP", "CUSTIF_UC_TEMP_COMP", "CAL_FORMAT_REV" }, Library.MiscInfo.GetAllCalFileNames());

            var table = Library.PowerInfo.GetCalFile("CUSTIF_DOWNCONVERTER_REFERENCE");
            Assert.Equal((9, 800, 0x57), (table.RowCount, table.ColCount, table.Number));
            Assert.Equal(62, Library.AttenuatorInfo.GetCalFile("CH1_CUSTIF_UC_ATTEN_PATH_RESPONSE_TX").ColCount);
            // A name owned by another handler gives null rather than throwing.
            Assert.Null(Library.PowerInfo.GetCalFile("CAL_TIMESTAMP"));
        }

        [Fact] // Job 11
        public void TablesAreZeroedFilledFromListsOrBytesAndFetched()
        {
            var frequency = Handlers.ElementAt(1);
            frequency.InitAllFilesToZero();
            // Two 9 × 3 channel definition tables and two 400 × 9 flatness tables, at 8 bytes per
            // double.
            Assert.Equal(new long[] { 9 * 3 * 8, 9 * 3 * 8, 400 * 9 * 8, 400 * 9 * 8 },
                frequency.GetAllCalFileNames().Select(name => new FileInfo(Path.Combine(FlashFolder, name)).Length));

            var definitions = Enumerable.Range(0, 9).Select(row => Values(3, column => 10 * row + column)).ToList();
            frequency.FillCalFile("CUSTIF_UC_CHANNEL_DEFINITION", definitions);
            Assert.Equal(definitions, frequency.FetchCalFile("CUSTIF_UC_CHANNEL_DEFINITION"));
            // Channel 9 is row 8 and RF max is column 2: 10 × 8 + 2 = 82.
            Assert.Equal(82, Library.FrequencyInfo.ChannelDefRFMaxGet(9, true, out msg));

            // A short row leaves its remaining cells zero and the rows after it in place.
            frequency.FillCalFile("CUSTIF_UC_CHANNEL_DEFINITION", new[] { Values(1, column => 5) }.Concat(definitions.Skip(1)).ToList());
            Assert.Equal(new[] { 5.0, 0, 0 }, frequency.FetchCalFile("CUSTIF_UC_CHANNEL_DEFINITION")[0]);
            Assert.Equal(82, Library.FrequencyInfo.ChannelDefRFMaxGet(9, true, out msg));

            // The negated definitions as row-major doubles, so row 8 column 2 comes back as -82.
            byte[] bytes = definitions.SelectMany(row => row).Select(value => -value).SelectMany(BitConverter.GetBytes).ToArray();
            frequency.FillCalFileFromBytes("CUSTIF_DC_CHANNEL_DEFINITION", bytes);
            Assert.Equal(-82, frequency.FetchCalFile("CUSTIF_DC_CHANNEL_DEFINITION")[8][2]);

            frequency.AddZeroPaddedFile("CUSTIF_UC_CHANNEL_DEFINITION");
            // AddZeroPaddedFile overwrites the filled table with zeros.
            Assert.All(frequency.FetchCalFile("CUSTIF_UC_CHANNEL_DEFINITION").SelectMany(row => row), value => Assert.Equal(0, value));
        }
    }
}
