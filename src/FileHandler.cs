using E7770CalFileLibrary.Interface;
using E7770CalFileLibrary.ErrorQueue;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Keysight.UXM.Platform.CIU;
using Keysight.InstrumentServices.Common.Domain;
using E7770CalFileLibrary;

namespace E7770CalFileLibrary
{
    /// <summary>
    /// Common base class for the storage handlers. Each calibration file is a flat row-major array
    /// of 8-byte doubles, RowCount × ColCount long. For example, 3 × 4 gives 96 bytes, and the
    /// value at row 1, column 2 sits at byte (1×4+2)×8 = 48.
    /// </summary>
    internal class FileHandler
    {
        private bool LocalStorageEnabled = false;
        protected string LocalStoragePath;
        private ICIUChannelCalibration FileSystem;
        protected CalFileLibrary Parent;

        protected FileHandler(ICIUChannelCalibration calibrationStorage, bool enableLocalStorage, string localStoragePath, CalFileLibrary parent)
        {
            FileSystem = calibrationStorage;
            LocalStorageEnabled = enableLocalStorage;
            LocalStoragePath = localStoragePath;
            Parent = parent;
        }

        /// <summary>
        /// Function to read any file as a byte array.
        /// </summary>
        /// <param name="fileName">The name of the calibration file to read</param>
        /// <returns>The bytes of the given calibration file</returns>
        protected Byte[] GetFileAsBytes(String fileName)
        {
            Byte[] fileArray;
            if (!LocalStorageEnabled)
            {
                // Without local storage, every access reads from whichever location the shared
                // calibration object currently points at (Flash or PC), as set by CalFileLibrary.
                FileSystem.ReadFile(fileName, out fileArray);
            }
            else
            {
                if (File.Exists(LocalStoragePath + System.IO.Path.DirectorySeparatorChar.ToString() + fileName))
                {
                    fileArray = File.ReadAllBytes(LocalStoragePath + System.IO.Path.DirectorySeparatorChar.ToString() + fileName);
                }
                else
                {
                    // Throwing FileNotFoundException here lets the Set* methods create a
                    // zero-filled file and carry on.
                    throw new FileNotFoundException("Binary Calibration File not found in local storage: " + fileName, new Exception());
                }
            }
            
            return fileArray;
        }

        protected void GetFullCalFile(String fileName, String localPath)
        {
            if (!LocalStorageEnabled)
            {
                // This overload copies the whole file to localPath without parsing it, so the file
                // size is not checked against RowCount and ColCount.
                FileSystem.ReadFile(fileName, localPath);
            }
            else
            {
                Byte[] fileArray = File.ReadAllBytes(LocalStoragePath + System.IO.Path.DirectorySeparatorChar.ToString() + fileName);
                using (BinaryWriter localWriter = new BinaryWriter(File.Open(localPath, FileMode.Create)))
                {
                    localWriter.Write(fileArray);
                    localWriter.Flush();
                }
            }
        }

        /// <summary>
        /// Writes a RowCount × ColCount file of zeros, so a later read sees the expected size. It
        /// goes through SetFullCalFile, so it follows the same local-or-device choice.
        /// </summary>
        protected void CreateZeroPaddedFile(CalFile file)
        {
            List<List<double>> padded = new List<List<double>>();
            for (int i = 0; i < file.RowCount; i++)
            {
                List<double> row = new List<double>();
                for (int j = 0; j < file.ColCount; j++)
                {
                    row.Add(0);
                }
                padded.Add(row);
            }
            
            SetFullCalFile(file, padded);
        }

        protected List<List<double>> GetFullCalFile(CalFile calFile)
        {
            // The file must hold at least RowCount × ColCount doubles. A shorter file throws
            // ArgumentException or ArgumentOutOfRangeException from BitConverter, because this
            // method does not catch either.
            Byte[] fileArray = GetFileAsBytes(calFile.Name);
            int values = 0;
            List<List<double>> temporaryList = new List<List<double>>();
            for (int i = 0; i < calFile.RowCount; i++)
            {
                List<double> row = new List<double>();
                for (int j = 0; j < calFile.ColCount; j++)
                {
                    double temp = BitConverter.ToDouble(fileArray, values);
                    values += sizeof(double);
                    row.Add(temp);
                }
                temporaryList.Add(row);
            }
            return temporaryList;
        }

        protected List<double> GetRow(CalFile calFile, int row, out IInternalMessage errorMessage)
        {
            return GetRowRaw(calFile, calFile.ColCount, calFile.RowCount, row, out errorMessage);
        }

        protected List<double> GetColumn(CalFile calFile, int col, out IInternalMessage errorMessage)
        {
            return GetColumnRaw(calFile, calFile.ColCount, calFile.RowCount, col, out errorMessage);
        }

        protected double GetValue(CalFile calFile, int col, int row, out IInternalMessage errorMessage)
        {
            return GetValueRaw(calFile, calFile.ColCount, calFile.RowCount, col, row, out errorMessage);
        }

        /// <summary>
        /// maxCol sets the stride, so passing dimensions that differ from the stored layout reads
        /// the wrong offsets. The whole file is decoded even when only one row is wanted. A row
        /// outside 0..maxRow-1 gives an empty list with no error.
        /// </summary>
        protected List<double> GetRowRaw(CalFile calFile, int maxCol, int maxRow, int row, out IInternalMessage errorMessage)
        {
            errorMessage = null;
            int values = 0;
            List<double> result = new List<double>();
            //In case there is errors collecting data, this is a part of the exception handling.
            int j = 0, i = 0;
            int sizeOfDouble = sizeof(double);
            Byte[] fileArray = GetFileAsBytes(calFile.Name);

            try
            {
                for (i = 0; i < maxRow; i++)
                {
                    for (j = 0; j < maxCol; j++)
                    {
                        double temp = BitConverter.ToDouble(fileArray, values);
                        values += sizeOfDouble;
                        // only want to input selected row
                        if (i == row)
                        {
                            result.Add(temp);
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException exception)
            {
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, j, i, exception.ToString());
                return result;
            }

            return result;
        }

        protected List<double> GetColumnRaw(CalFile calFile, int maxCol, int maxRow, int col, out IInternalMessage errorMessage)
        {
            errorMessage = null;
            int values = 0;
            List<double> result = new List<double>();
            //In case there is errors collecting data, this is a part of the exception handling.
            int j = 0, i = 0;
            int sizeOfDouble = sizeof(double);
            Byte[] fileArray = GetFileAsBytes(calFile.Name);

            try
            {
                // Here j counts rows and i counts columns, the reverse of GetRowRaw. The error
                // message below passes them in matching order.
                for (j = 0; j < maxRow; j++)
                {
                    for (i = 0; i < maxCol; i++)
                    {
                        double temp = BitConverter.ToDouble(fileArray, values);
                        values += sizeOfDouble;
                        // only want to input selected column
                        if (i == col)
                        {
                            result.Add(temp);
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException exception)
            {
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, i, j, exception.ToString());
                return result;
            }

            return result;
        }

        /// <summary>
        /// The scan stops at the target, so only the bytes before it must exist. An out-of-range
        /// row or column returns 0 with no error, the same as a stored zero.
        /// </summary>
        protected double GetValueRaw(CalFile calFile, int maxCol, int maxRow, int col, int row, out IInternalMessage errorMessage)
        {
            errorMessage = null;
            //In case there is errors collecting data, this is a part of the exception handling.
            int j = 0, i = 0;
            int sizeOfDouble = sizeof(double);
            Byte[] fileArray = GetFileAsBytes(calFile.Name);

            try
            {
                int offset = 0;
                for (i = 0; i < maxRow; i++)
                {
                    for (j = 0; j < maxCol; j++)
                    {
                        double temp = BitConverter.ToDouble(fileArray, offset);
                        offset += sizeOfDouble;
                        // only want to input selected value
                        if (i == row && j == col)
                        {
                            return temp;
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException exception)
            {
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, j, i, exception.ToString());
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Writes the entire calibration file. It is intended when dealing with the entire file
        /// </summary>
        /// <param name="calFile">The calibration file to write.</param>
        /// <param name="data">The calibration data to write. Should be the same length as in file</param>
        protected void SetFullCalFile(CalFile calFile, List<List<double>> data)
        {
            // The buffer size comes from the declared dimensions, not from data. Values missing
            // from a row stay zero, and the next row starts at its own offset. Extra values run
            // on into the following cells, and past the end BlockCopy throws ArgumentException.
            Byte[] writeBuffer = new byte[calFile.ColCount * calFile.RowCount * sizeof(double)];
            int offset = 0;
            int rowEnd = 0;
            foreach (var row in data)
            {
                rowEnd += calFile.ColCount * sizeof(double);
                foreach (double value in row)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(value), 0, writeBuffer, offset, sizeof(double));
                    offset += sizeof(double);
                }
                offset = Math.Max(offset, rowEnd);
            }

            if (!LocalStorageEnabled)
            {
                // The third argument is passed as true on every write path here.
                FileSystem.WriteFile(calFile.Name, writeBuffer, true);
            }
            else
            {
                using (BinaryWriter localWriter = new BinaryWriter(File.Open(LocalStoragePath + System.IO.Path.DirectorySeparatorChar.ToString() + calFile.Name, FileMode.Create)))
                {
                    localWriter.Write(writeBuffer);
                }
            }
        }

        /// <summary>
        /// This always writes to the device and ignores local storage, unlike SetFullCalFileEx.
        /// </summary>
        protected void SetFullCalFile(CalFile file, Byte[] data)
        {
            //This is for the ConstSwitch files
            FileSystem.WriteFile(file.Name, data, true);
        }

        protected void SetFullCalFileEx(CalFile file, Byte[] data)
        {
            //This is for the ConstSwitch files
            if (!LocalStorageEnabled)
            {
                FileSystem.WriteFile(file.Name, data, true);
            }
            else
            {
                using (BinaryWriter localWriter = new BinaryWriter(File.Open(LocalStoragePath + System.IO.Path.DirectorySeparatorChar.ToString() + file.Name, FileMode.Create)))
                {
                    localWriter.Write(data);
                }
            }
        }

        /// <summary>
        /// Buffer zero-padding is performed, if necessary. 
        /// If the given row value is out of range, then an error message is returned and nothing is written
        /// </summary>
        /// <param name="calFile">The calibration file to write.</param>
        /// <param name="row">The row # that the data is to be written to.</param>
        /// <param name="data">The calibration data to write. Should be the length of the row to be overwritten, i.e. the number of columns</param>
        protected void SetRow(CalFile calFile, int row, List<double> data, out IInternalMessage errorMessage)
        {
            errorMessage = null;

            List<List<double>> temporaryList;

            try
            {
                // A file that is missing, or cannot be read from the device, is replaced by a
                // zero-filled one before the row is written. The error message is still returned
                // even though the write goes ahead.
                temporaryList = GetFullCalFile(calFile);
            }
            catch (CIUException exception)
            {
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, 0, row, exception.ToString());
                CreateZeroPaddedFile(calFile);
                temporaryList = GetFullCalFile(calFile);
            }
            catch (FileNotFoundException exception)
            {
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, 0, row, exception.ToString());
                CreateZeroPaddedFile(calFile);
                temporaryList = GetFullCalFile(calFile);
            }

            if (row < temporaryList.Count)
            {
                // The list is stored as is, so its length is not checked against ColCount. A
                // longer list throws in SetFullCalFile.
                temporaryList[row] = data;
                SetFullCalFile(calFile, temporaryList);
            }
            else
            {
                // A row past the end leaves the file unchanged, except that a missing file has
                // already been created as zeros. A negative row throws from the list indexer and
                // is not reported.
                ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException(string.Format("Trying to write outside of allowed cal file boundaries; MaxRow: {0}, Row trying to write to: {1}", temporaryList.Count, row));
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, 0, row, exception.ToString());
            }
        }

        /// <summary>
        /// Buffer zero-padding is performed, if necessary. 
        /// </summary>
        /// <param name="calFile">The calibration file to write.</param>
        /// <param name="column">The column # that the data is to be written to.</param>
        /// <param name="data">The calibration data to write. Should be the length of the column to be overwritten, i.e. the number of rows</param>
        /// <param name="startFromRow">The row # to start writing from; if not set, then it will write to the entire column</param>
        protected void SetColumn(CalFile calFile, int column, List<double> data, out IInternalMessage errorMessage, int startFromRow = 0)
        {
            errorMessage = null;

            List<List<double>> temporaryList;

            try
            {
                temporaryList = GetFullCalFile(calFile);
            }
            catch (CIUException exception)
            {
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, column, 0, exception.ToString());
                CreateZeroPaddedFile(calFile);
                temporaryList = GetFullCalFile(calFile);
            }
            catch (FileNotFoundException exception)
            {
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, column, 0, exception.ToString());
                CreateZeroPaddedFile(calFile);
                temporaryList = GetFullCalFile(calFile);
            }

            int index = 0;
            // Rows before startFromRow are left as they are, and data[0] goes to row startFromRow.
            // When data runs out, the rest of the rows keep their old values, an error is reported
            // for each of them, and the file is still written.
            foreach (var row in temporaryList.Skip(startFromRow))
            {
                if (index < data.Count)
                {
                    // A column outside 0..ColCount-1 throws here and is not caught.
                    row[column] = data[index++];
                }
                else
                {
                    ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException(string.Format("Trying to write outside of allowed cal file boundaries; MaxCol: {0}, Column trying to write to: {1}", data.Count - 1, index));
                    errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, column, 0, exception.ToString());
                }
            }

            SetFullCalFile(calFile, temporaryList);
        }
        /// <summary>
        /// Buffer zero-padding is performed, if necessary. Writes on one row, one column with given value.
        /// </summary>
        /// <param name="calFile">The calibration file to write.</param>
        /// <param name="row">The row # that the data is to be written to.</param>
        /// <param name="column">The column # that the data is to be written to.</param>
        /// <param name="value">The calibration value to write.</param>
        protected void SetValue(CalFile calFile, int row, int column, double value, out IInternalMessage errorMessage)
        {
            errorMessage = null;

            List<List<double>> temporaryList;

            try
            {
                temporaryList = GetFullCalFile(calFile);
            }
            catch (CIUException exception)
            {
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, column, 0, exception.ToString());
                CreateZeroPaddedFile(calFile);
                temporaryList = GetFullCalFile(calFile);
            }
            catch (FileNotFoundException exception)
            {
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, column, 0, exception.ToString());
                CreateZeroPaddedFile(calFile);
                temporaryList = GetFullCalFile(calFile);
            }

            // Both indices are checked before the write. Out of range means nothing is written
            // apart from any zero-filled file made above.
            if ((row.InRange(0, calFile.RowCount - 1) && column.InRange(0, calFile.ColCount - 1)))
            {
                temporaryList[row][column] = value;
                SetFullCalFile(calFile, temporaryList);
            }
            else
            {
                ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException(null, "Trying to set value outside of allowed cal file boundaries");
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, calFile.Name, calFile.ColCount, calFile.RowCount, column, row, exception.ToString());
            }
        }
    }
}
