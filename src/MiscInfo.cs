/*
 * Reads and writes three calibration files: a one-cell timestamp, a 240-row single-column
 * temperature table and a ten-column format-revision record. The work is done through the
 * inherited FileHandler cell and file methods. Every accessor first finds its CalFile by exact
 * name through GetCalFile and then reads or writes one cell or a whole file. The temperature table
 * keeps a time index in row 0, the start temperature in row 1 and the end temperature in its last
 * row. GetCalFileFormatVersion parses the byte layout that WriteCalFileFormatVersion builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using E7770CalFileLibrary.ErrorQueue;
using E7770CalFileLibrary.Interface;
using Keysight.UXM.Platform.CIU;

namespace E7770CalFileLibrary
{
    internal class MiscInfo : FileHandler, IProvideMiscInfo
    {
        /// <summary>
        /// Protected so MiscInfoEx can iterate the same three files; the list is fixed at
        /// construction and only looked up afterwards.
        /// </summary>
        protected List<CalFile> CalFiles;

        internal MiscInfo(ICIUChannelCalibration calibrationStorage, bool enableLocalStorage, string localStoragePath, CalFileLibrary parent) : base(calibrationStorage, enableLocalStorage, localStoragePath, parent)
        {
            // Each entry gives name, row count, column count and object id; the row and column
            // counts drive the arithmetic below, e.g. RowCount 240 makes the last temperature row
            // 239.
            CalFiles = new List<CalFile>
            {
                new CalFile("CAL_TIMESTAMP", 1,
                            1, 0x51),

                new CalFile("CUSTIF_UC_TEMP_COMP",
                            240,
                            1, 0x52),
                new CalFile("CAL_FORMAT_REV",
                            1,
                            10, 0x58)
            };
        }

        public List<CalFile> GetAllCalFiles()
        {
            return CalFiles;
        }

        public List<string> GetAllCalFileNames()
        {
            List<string> calFileNames = new List<string>();
            foreach (CalFile calFile in CalFiles) { calFileNames.Add(calFile.Name); }
            return calFileNames;
        }

        public CalFile GetCalFile(string name)
        {
            // Exact, case-sensitive name match; an unknown name yields null, which the accessors
            // below pass straight on to FileHandler.
            return CalFiles.FirstOrDefault(file => file.Name == name);
        }

        /// <summary>
        /// Scans LocalStoragePath and stores the bytes of each file whose name equals one of the
        /// three CalFile names; any other file in the folder is skipped.
        /// </summary>
        public void WriteLocalFilesToFlash()
        {
            string[] files = Directory.GetFiles(LocalStoragePath);
            if (files.Count() > 0)
            {
                foreach (string filename in files)
                {
                    string relativeName = Path.GetFileName(filename);
                    if (GetCalFile(relativeName) != null)
                    {
                        byte[] bytes = File.ReadAllBytes($"{LocalStoragePath}{Path.DirectorySeparatorChar}{relativeName}");
                        SetFullCalFile(GetCalFile(relativeName), bytes);
                    }
                }
            }
        }

        public void ReadAllFilesFromFlash(string localPath)
        {
            foreach (CalFile calFile in CalFiles)
            {
                string fullPathName = $"{localPath}\\{calFile.Name}";
                // The catch is per file, so a file missing from flash only writes a console line
                // and the remaining files are still read.
                try
                {
                    GetFullCalFile(calFile.Name, fullPathName);
                }
                catch (CIUException ex)
                {
                    Console.WriteLine(@"CIU Exception caught in MiscInfo.ReadAllFilesFromFlash: {0}", ex.ToString());
                }
            }
        }

        public void Dispose() { }

        public double GetTimestamp(out IInternalMessage errorMessage)
        {
            return GetValue(GetCalFile("CAL_TIMESTAMP"), 0, 0, out errorMessage);
        }

        public void SetTimestamp(double timestamp , out IInternalMessage errorMessage)
        {
            SetValue(GetCalFile("CAL_TIMESTAMP"), 0, 0, timestamp, out errorMessage);
        }
 
        public double GetCalTemperature(bool atCalStart, out IInternalMessage errorMessage)
        {
            if (!atCalStart)
            {
                // With RowCount 240 this reads column 0, row 239, the last slot of the table.
                return GetValue(GetCalFile("CUSTIF_UC_TEMP_COMP"), 0, GetCalFile("CUSTIF_UC_TEMP_COMP").RowCount - 1, out errorMessage);
            }
            else
            {
                return GetValue(GetCalFile("CUSTIF_UC_TEMP_COMP"), 0, 1, out errorMessage);//The 0th location has the time index: It's the 1th location that has the temp data
            }
        }

        public double GetCalTemperature(int row, out IInternalMessage errorMessage)
        {
            return GetValue(GetCalFile("CUSTIF_UC_TEMP_COMP"), 0, row, out errorMessage);
        }

        public void SetCalTemperature(bool atCalStart, double data, out IInternalMessage errorMessage)
        {
            if (atCalStart)
            {
                // SetValue takes row before column, so this writes row 1, column 0, the same cell
                // GetCalTemperature(true) reads.
                SetValue(GetCalFile("CUSTIF_UC_TEMP_COMP"), 1, 0, data, out errorMessage);//The 0th location has the time index: It's the 1th location that has the temp data
            }
            else
            {
                // Row RowCount - 1 = 239 matches the cell read by GetCalTemperature(false).
                SetValue(GetCalFile("CUSTIF_UC_TEMP_COMP"), GetCalFile("CUSTIF_UC_TEMP_COMP").RowCount-1 , 0, data, out errorMessage);
            }
        }

        public void SetCalTemperature(int row, double data, out IInternalMessage errorMessage)
        {
            //-----Fix issue with too many temperature readings
            if (row>239)
            {
                // Rows past the table end are clamped, e.g. row 300 writes row 239, which is the
                // cell that holds the end temperature.
                row = 239;
            }

            SetValue(GetCalFile("CUSTIF_UC_TEMP_COMP"), row, 0, data, out errorMessage);
        }

        public void SetCalTemperatureTimeIndex(int index, out IInternalMessage errorMessage)
        {
            // The int is stored as a double in row 0, the cell the temperature setters leave alone
            // for rows 1 and up.
            SetValue(GetCalFile("CUSTIF_UC_TEMP_COMP"), 0, 0, index, out errorMessage);
        }

        public int GetCalTemperatureTimeIndex(out IInternalMessage errorMessage)
        {
            // Convert.ToInt32 rounds to the nearest integer, so an index written by
            // SetCalTemperatureTimeIndex comes back unchanged.
            return Convert.ToInt32(GetValue(GetCalFile("CUSTIF_UC_TEMP_COMP"), 0, 0, out errorMessage));
        }

        public void GetCalFileFormatVersion(out CalFileFormatVersion calFileVersion, out double CalFileTimestamp, out IInternalMessage errorMessage)
        {

            // These defaults are returned unless the magic bytes and version both match; a missing
            // file leaves errorMessage null.
            calFileVersion   = CalFileFormatVersion.Unknown;
            CalFileTimestamp = 0.0;
            errorMessage     = null;

            try
            {
                byte[] byteArray = GetFileAsBytes(GetCalFile("CAL_FORMAT_REV").Name);

                // Expected layout: bytes 0–1 'C','F', byte 2 the version, bytes 8–15 the
                // timestamp.
                if (byteArray[0] == Convert.ToByte('C') && byteArray[1] == Convert.ToByte('F') )
                {
                    if(byteArray[2] == Convert.ToByte(CalFileFormatVersion.V1))
                    {
                        calFileVersion = CalFileFormatVersion.V1;
                        // The timestamp is read in machine byte order, the same order
                        // BitConverter.GetBytes used when it was written.
                        CalFileTimestamp = BitConverter.ToDouble(byteArray, 8);
                    }
                    else
                    {
                        errorMessage = new GeneralInternalMessage("CAL_FORMAT_REV - file format not handled by this library version", MethodBase.GetCurrentMethod().Name, "CAL_FORMAT_REV", 0, 0, 0, 0, "");
                    }
                }
                else
                {
                    errorMessage = new GeneralInternalMessage("CAL_FORMAT_REV - magic value mismatch", MethodBase.GetCurrentMethod().Name, "CAL_FORMAT_REV", 0, 0, 0, 0, "");
                }
            }
            catch (FileNotFoundException)
            {
                // file does not exist, report CalFileFormat version: Unknown
            }
            catch (CIUException)
            {
                // no cal file stored in the flash, for example after a secure erase, 
                // report CalFileFormat version: Unknown
            }
        }

        public void WriteCalFileFormatVersion(double CalibrationTimestamp, out IInternalMessage errorMessage)
        {
            errorMessage = null;

            try
            {
                // 1 row × 10 columns × 8 bytes gives an 80-byte zeroed buffer; bytes 16–79 stay
                // zero.
                byte[] byteArray = new byte[GetCalFile("CAL_FORMAT_REV").RowCount * GetCalFile("CAL_FORMAT_REV").ColCount * 8];

                byteArray[0] = Convert.ToByte('C');
                byteArray[1] = Convert.ToByte('F');
                byteArray[2] = Convert.ToByte(CalFileFormatVersion.V1);
                byteArray[3] = 0;

                byteArray[4] = byteArray[5] = byteArray[6] = byteArray[7] = 0;

                // The timestamp's eight bytes fill positions 8–15, where GetCalFileFormatVersion
                // reads them.
                BitConverter.GetBytes(CalibrationTimestamp).CopyTo(byteArray, 8);
                
                // Only a FileNotFoundException from this write becomes an errorMessage; any other
                // exception propagates to the caller.
                SetFullCalFileEx(GetCalFile("CAL_FORMAT_REV"), byteArray);
            }
            catch (FileNotFoundException)
            {
                // for what ever reason, this call fails
                errorMessage = new GeneralInternalMessage("CAL_FORMAT_REV - error in WriteCalFileFormatVersion", MethodBase.GetCurrentMethod().Name, "CAL_FORMAT_REV", 0, 0, 0, 0, "");
            }            
        }
    }
}
