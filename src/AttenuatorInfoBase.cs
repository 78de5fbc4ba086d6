using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using System.Text;
using Keysight.UXM.Platform.CIU;
using System.Reflection;
using E7770CalFileLibrary.ErrorQueue;

namespace E7770CalFileLibrary
{
    /// <summary>
    /// This class keeps calibration tables in CalFiles and reads or writes their rows, columns and
    /// single cells through FileHandler. For some UC and DC lookups, it tries a "_TXRX" table first
    /// and falls back to the unsuffixed or "_TX" table.
    /// </summary>
    internal abstract class AttenuatorInfoBase : FileHandler, Interface.IProvideAttenuatorInfo, Interface.IStoreCalFiles, IDisposable
    {
        protected List<CalFile> CalFiles;

        public abstract double AttenPathUCResponseGet(int channel, Connector outputConnector, int frequencyFlatnessIndex, int VATT2UCStep, bool isVATT3UCAtMaxAtten, out IInternalMessage errorMessage);


        public abstract List<double> AttenPathUCResponseGetSweep(int channel, Connector outputConnector, int VATT2UCStep, bool isVATT3UCAtMaxAtten, out IInternalMessage errorMessage);



        internal AttenuatorInfoBase(Keysight.UXM.Platform.CIU.ICIUChannelCalibration calibrationStorage,
            bool enableLocalStorage,
            string localStoragePath,
            E7770CalFileLibrary.CalFileLibrary parent) : base(calibrationStorage, enableLocalStorage, localStoragePath, parent)
        {

        }

        /// <summary>
        /// Delegate type to choose between GetColumn and GetRow.
        /// </summary>
        protected delegate List<double> GetColumnOrRow(CalFile calFile, int columnOrRow, out IInternalMessage errorMessage);

        /// <summary>
        /// This delegate supplies the per-channel antenna offset that is added to response data by
        /// the fetch helpers.
        /// </summary>
        protected delegate double OffsetMethod(int channel, out IInternalMessage errorMessage);

        /// <summary>
        /// Gets all the cal file objects
        /// </summary>
        /// <returns></returns>
        public List<CalFile> GetAllCalFiles()
        {
            // The same list instance is returned, so changes made by the caller affect this
            // object.
            return CalFiles;
        }

        /// <summary>
        /// Get all the cal file names
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllCalFileNames()
        {
            List<string> fileNames = new List<string>();

            foreach (var file in CalFiles)
            {
                fileNames.Add(file.Name);
            }

            return fileNames;
        }

        /// <summary>
        /// Gets the cal file with the matching name provided
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public CalFile GetCalFile(string name)
        {
            // This returns null when no table has exactly this name, and the first match when
            // names repeat.
            return CalFiles.FirstOrDefault(file => file.Name == name);
        }

        /// <summary>
        /// Writes file copies of all the cal files saved in the local directory (provided in initialization) back to flash memory in E7770A
        /// </summary>
        public void WriteLocalFilesToFlash()
        {
            // Only counts files within the local directory, doesn't count sub-directories
            string[] localFiles = Directory.GetFiles(LocalStoragePath);

            // As long as there's more than 0 local files,
            // we retreive and write to flash memory

            if (localFiles.Count() > 0)
            {
                // Only the top-level files in LocalStoragePath are considered. A file is written
                // to flash only when its name exactly matches a table loaded into CalFiles, so
                // other files in the folder are ignored.
                foreach (string file in localFiles)
                {
                    // The file name alone is the lookup key, which means a local copy must keep
                    // the exact table name with no added extension.
                    string fileName = Path.GetFileName(file);

                    // As long as I have the
                    // file in my cal file class object,
                    // which I get from the initial
                    // read of all cal files from flash,
                    // I can write the file back.
                    if (GetCalFile(fileName) != null)
                    {
                        // Read all the bytes of out local file
                        // and save it on the calfile object.
                        byte[] bytes = File.ReadAllBytes(LocalStoragePath + Path.DirectorySeparatorChar + fileName);

                        // Set the full cal file bytes back to flash
                        SetFullCalFile(GetCalFile(fileName), bytes);
                    }
                }
            }
        }

        /// <summary>
        /// Reads all the cal file bytes from flash and saves it in a local directory path provided
        /// </summary>
        /// <param name="localPath"> Directory path to save the local files retrieved from flash</param>

        public void ReadAllFilesFromFlash(string localPath)
        {
            foreach (var calFile in CalFiles)
            {
                // The two antenna offset tables are left out of the copy to the local folder. The
                // other tables are written one file per table name.
                if ((calFile.Name != "CUSTIF_UC_OFFSET_TXFRONT") && (calFile.Name != "CUSTIF_DC_OFFSET_RXFRONT"))
                {
                    // Generate string for full local path, with file name                    
                    string fullPath = String.Format("{0}\\{1}", localPath, calFile.Name);

                    // A CIUException on one table is logged to the console and the loop moves on,
                    // so one failed read does not stop the rest from being copied.
                    try
                    {
                        // Write the full cal file to local directory
                        GetFullCalFile(calFile.Name, fullPath);
                    }
                    catch (CIUException exception)
                    {
                        Console.WriteLine("CIU Exception caught in AttenuatorInfo.ReadAllFilesFromFlash: {0}", exception.ToString());
                    }
                }

            }

        }

        /// <summary>
        /// Disposes the cal library.
        /// </summary>
        public void Dispose()
        {

        }


        //! Methods for P1dB Backoff.

        /// <summary>
        /// Sets the P1dB backoff for all attenuators (20dB Hi Atten, 20dB Lo Atten, UC, DC, LO1, LO2) and
        /// LO attenuators separately.
        /// </summary>
        /// <param name="attenuator"></param>
        /// <param name="loAttenuators"></param>
        /// <param name="value"></param>
        /// <param name="errorMessage"></param>
        public void P1dBBackoffSet(UpDownPowerGainControl attenuator, bool loAttenuators, double value, out IInternalMessage errorMessage, double loAtt1Val = 0.0, double loAtt2Val = 0.0)
        {
            errorMessage = null;

            // When loAttenuators is true, only rows 0 and 1 are written, from loAtt1Val and
            // loAtt2Val. In that case attenuator and value are ignored.
            if (loAttenuators)
            {
                // Each write's errorMessage is replaced by the next call, so only the result of
                // the last write reaches the caller.
                SetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 0, new List<double> { loAtt1Val }, out errorMessage);
                SetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 1, new List<double> { loAtt2Val }, out errorMessage);
            }
            else
            {
                // The rows of ATTEN_P1DB_BACKOFF are LO = 2, O20_DB_H = 3, O20_DB_L = 4, DC = 5,
                // O14_DB_H = 6, O14_DB_L = 7 and O10_DB_H = 8. P1dBBackoffGet relies on the same
                // mapping. Any other enum value writes nothing and leaves errorMessage null.
                switch (attenuator)
                {
                    case UpDownPowerGainControl.LO:
                        SetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 2, new List<double> { value }, out errorMessage);
                        break;
                    case UpDownPowerGainControl.O20_DB_H:
                        SetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 3, new List<double> { value }, out errorMessage);
                        break;
                    case UpDownPowerGainControl.O20_DB_L:
                        SetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 4, new List<double> { value }, out errorMessage);
                        break;
                    case UpDownPowerGainControl.DC:
                        SetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 5, new List<double> { value }, out errorMessage);
                        break;
                    case UpDownPowerGainControl.O14_DB_H:
                        SetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 6, new List<double> { value }, out errorMessage);
                        break;
                    case UpDownPowerGainControl.O14_DB_L:
                        SetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 7, new List<double> { value }, out errorMessage);
                        break;
                    case UpDownPowerGainControl.O10_DB_H:
                        SetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 8, new List<double> { value }, out errorMessage);
                        break;
                }
            }

           
         
        }

        public double P1dBBackoffGet(UpDownPowerGainControl attenuator, out IInternalMessage errorMessage, bool LOAtt1 = false, bool LOAtt2 = false)
        {
            errorMessage = null;

            // LOAtt1 is checked before LOAtt2 and before attenuator, so it wins when more than one
            // is set. Each read returns element 0 of the row.
            if (LOAtt1)
            {
                return GetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 0, out errorMessage)[0];
            }

            if (LOAtt2)
            {
                return GetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 1, out errorMessage)[0];
            }

            switch (attenuator)
            {
                case UpDownPowerGainControl.LO:
                    return GetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 2, out errorMessage)[0];
                case UpDownPowerGainControl.O20_DB_H:
                    return GetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 3, out errorMessage)[0];
                case UpDownPowerGainControl.O20_DB_L:
                    return GetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 4, out errorMessage)[0];
                case UpDownPowerGainControl.DC:
                    return GetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 5, out errorMessage)[0];
                case UpDownPowerGainControl.O14_DB_H:
                    return GetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 6, out errorMessage)[0];
                case UpDownPowerGainControl.O14_DB_L:
                    return GetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 7, out errorMessage)[0];
                case UpDownPowerGainControl.O10_DB_H:
                    return GetRow(GetCalFile("ATTEN_P1DB_BACKOFF"), 8, out errorMessage)[0];
            }
            // Any attenuator outside the mapped rows returns 0.0 with a null errorMessage.
            return 0.0;
        }

        /// <summary>
        /// Set the LO attenuator settings for target channel
        /// </summary>
        /// <param name="channel">channel number</param>
        /// <param name="vatt1"></param>
        /// <param name="vatt2"></param>
        /// <param name="errorMessage">returns error message</param>
        public void LOAttenuatorSettingsSet(int channel, double vatt1, double vatt2, out IInternalMessage errorMessage)
        {

            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // Each channel's row holds two entries: vatt1, then vatt2.
            SetRow(GetCalFile("CUSTIF_IF_LO_ATTENUATOR"), channel - 1, new List<double> { vatt1, vatt2 }, out errorMessage);

        }


        /// <summary>
        /// Retrieves the LO attenuator settings
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public List<double> LOAttenuatorSettingsGet(int channel, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            return GetRow(GetCalFile("CUSTIF_IF_LO_ATTENUATOR"), channel - 1, out errorMessage);

        }

        /// <summary>
        /// SetsV (C) of DAC with a column of 91 possible settings ranging from -30 to 0 db and their relative attenuator setting losses
        /// </summary>
        /// <param name="attenuator"></param>
        /// <param name="attSetting"></param>
        /// <param name="relativeAttSettingLoss"></param>
        /// <param name="errorMessage"></param>
        public void DACSensitivitySet(UpDownPowerGainControl attenuator, List<double> attSetting, List<double> relativeAttSettingLoss, out IInternalMessage errorMessage)
        {
            // Generate the cal file name
            string filename = attenuator.ToString() + "_DAC_SENSITIVITY";

            // First column represents the att Setting
            SetColumn(GetCalFile(filename), 0, attSetting, out errorMessage);

            // Second column represents the relative att setting loss
            SetColumn(GetCalFile(filename), 1, relativeAttSettingLoss, out errorMessage);
        }

        /// <summary>
        /// Gets all the att. settings and the relative att. setting losses
        /// </summary>
        /// <param name="attenuator"></param>
        /// <param name="attSetting"></param>
        /// <param name="relativeAttSettingLoss"></param>
        /// <param name="errorMessage"></param>
        public void DACSensitivityGetAll(UpDownPowerGainControl attenuator, out List<double> attSetting, out List<double> relativeAttSettingLoss, out IInternalMessage errorMessage)
        {
            // Generate the cal file name
            string filename = attenuator.ToString() + "_DAC_SENSITIVITY";

            // First column represents the att Setting
            attSetting = GetColumn(GetCalFile(filename), 0, out errorMessage);

            // Second column represents the relative att setting loss
            relativeAttSettingLoss = GetColumn(GetCalFile(filename), 1, out errorMessage);
        }

        /// <summary>
        /// Gets the V (v) of DAC from the single provided att. setting value, that most closely matches with a value (within the range of -0 to -30 db) from 
        /// column 2 of the DAC_SENSITIVITY cal file for the respective attenuator
        /// </summary>
        /// <param name="attenuator"></param>
        /// <param name="attSetting"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public double DACSensitivityGet(UpDownPowerGainControl attenuator, double attSetting, out IInternalMessage errorMessage)
        {

            // The range check applies only to the requested setting. The stored column can hold
            // values outside -30..0, and the nearest one is still chosen.
            if (!(attSetting.InRange(-30.0, 0.0)))
            {
                throw new ArgumentOutOfRangeException("Invalid attenuator setting. Valid setting values include dB values from -30 to 0 only!", new Exception());
            }

            string filename = attenuator.ToString() + "_DAC_SENSITIVITY";

            List<double> att_value = GetColumn(GetCalFile(filename), 1, out errorMessage);

            // This picks the stored value closest to attSetting. On a tie, OrderBy is stable, so
            // the earliest entry in the column wins. An empty column makes First throw
            // InvalidOperationException.
            double nearestAttSetting = att_value.Select(p => new
            {
                Value = p,
                Difference = Math.Abs(p - attSetting)
            }).OrderBy(p => p.Difference).First().Value;

            // Retrieve the list again, this is required to find the Index that will
            // be used for all the cal files of a particular attenuator.
            att_value = GetColumn(GetCalFile(filename), 1, out errorMessage);

            // The index is found by exact double equality against a value taken from the same
            // column contents, so it matches the first entry with that value. With duplicates, the
            // first occurrence decides the row.
            int indexOf = att_value.FindIndex(a => a == nearestAttSetting);

            // Column 0 at the matched index holds the DAC value paired with the nearest
            // attenuation in column 1. For example, if column 1 is {0, -1, -2} and attSetting is
            // -1.2, index 1 is chosen and column 0, entry 1 is returned.
            return GetValue(GetCalFile(filename), 0, indexOf, out errorMessage);

        }


        /// <summary>
        /// Sets the VATT1UC attenuator setting in dB for different states characerized by the SystemSetup enum value provided
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="systemSetup"></param>
        /// <param name="value"></param>
        /// <param name="errorMessage"></param>
        public void DefaultAttenuationVATT1UCSet(int channel, SystemSetup systemSetup, double value, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // Set the cal value at the respective row, column in the provided cal file
            SetValue(GetCalFile("UC_VATT1UC_ATTEN_DEFAULT"), channel - 1, (int)systemSetup, value, out errorMessage);

        }

        /// <summary>
        /// Retrieves the VATT1UC attenuator setting in dB for different states characerized by the SystemSetup enum value provided
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="systemSetup"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public double DefaultAttenuationVATT1UCGet(int channel, SystemSetup systemSetup, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // Indexing the returned row by the enum value throws ArgumentOutOfRangeException if
            // the row is shorter than that value.
            return GetRow(GetCalFile("UC_VATT1UC_ATTEN_DEFAULT"), channel - 1, out errorMessage)[(int)systemSetup];

        }

        /// <summary>
        /// Sets the intermediate attenuator factors @ 42 frequency points, for different states characerized by the SystemSetup enum value provided
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="systemSetup"></param>
        /// <param name="data"></param>
        /// <param name="errorMessage"></param>
        public void RelativeResponseVATT1UCSet(int channel, SystemSetup systemSetup, List<double> data, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // There is no underscore after the channel number, unlike the CUSTIF table names.
            string filename = "CH" + channel + "VATT1UC_RELATIVE_RESPONSE";

            // In order to set the results in column format, we pass the SystemSetup enum and type refer to it 
            // receives the list from utility in one Loss Measurement.
            // Then the second points of all the modes is captured by UI from utility.
            // then we pass list2 and int 2 for column 2 and that list added to same scpi
            SetColumn(GetCalFile(filename), (int)systemSetup, data, out errorMessage);

        }

        /// <summary>
        /// Retrieves the intermediate attenuator factors @ 42 frequency points, for different states characerized by the SystemSetup enum value provided
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="systemSetup"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public List<double> RelativeResponseVATT1UCGet(int channel, SystemSetup systemSetup, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            string filename = "CH" + channel + "VATT1UC_RELATIVE_RESPONSE";

            return GetColumn(GetCalFile(filename), (int)systemSetup, out errorMessage);

        }

        /// <summary>
        /// Sets the upconvert path settings for VATT2UC for a particular step in dB
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="outputConnector">Fixed as Connector type RFIOOut1 in CAL_UI.exe</param>
        /// <param name="VATT2UCStep"></param>
        /// <param name="data"></param>
        /// <param name="errorMessage"></param>
        public void AmpPathUCSettingsSet(int channel, Connector outputConnector, int VATT2UCStep, double data, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (!(VATT2UCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT2UC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_UC_AMP_PATH_RESPONSE");


            // P1 selects the "_TX" table, and every other connector selects
            // "_TXRX". The same test decides the table for reads in AmpPathUCResponseGetSweep and
            // AmpPathUCResponseGet.
            if (outputConnector == Connector.P1)
            {
                filename.Append("_TX");
            }
            else
            {
                filename.Append("_TXRX");
            }

            // Only row or column 0 at index VATT2UCStep is written. In the matching response set,
            // the step column is written from position 1 onward, so position 0 holds this setting.
            SetValue(GetCalFile(filename.ToString()), 0, VATT2UCStep, data, out errorMessage);

        }

        /// <summary>
        /// Sets the upconvert path settings for VATT2UC for all steps in dB
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="outputConnector">Fixed as Connector type RFIOOut1 in CAL_UI.exe</param>
        /// <param name="VATT2UCStep"></param>
        /// <param name="data"></param>
        /// <param name="errorMessage"></param>
        public void AmpPathUCResponseSet(int channel, Connector outputConnector, int VATT2UCStep, List<double> data, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (!(VATT2UCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT2UC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_UC_AMP_PATH_RESPONSE");

            if (outputConnector == Connector.P1)
            {
                filename.Append("_TX");
            }
            else
            {
                filename.Append("_TXRX");
            }

            // The column for VATT2UCStep is written starting at position 1, so position 0, which
            // holds the setting value, is preserved.
            SetColumn(GetCalFile(filename.ToString()), VATT2UCStep, data, out errorMessage, 1);

        }

        /// <summary>
        /// Sets the upconvert path settings for VATT1UC & VATT2UC for a particular step in dB
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="outputConnector">Fixed as Connector type RFIOOut1 in CAL_UI.exe</param>
        /// <param name="VATT2UCStep"></param>
        /// <param name="data"></param>
        /// <param name="errorMessage"></param>
        public void AttenPathUCSettingsSet(int channel, Connector outputConnector, int VATT2UCStep, bool isVATT3UCAtMaxAtten, double data, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_UC_ATTEN_PATH_RESPONSE");


            if (outputConnector == Connector.P1)
            {
                filename.Append("_TX");
            }
            else
            {
                filename.Append("_TXRX");
            }

            // Unlike the amp path setter, VATT2UCStep is not range-checked here, and
            // isVATT3UCAtMaxAtten does not take part in choosing the table.
            SetValue(GetCalFile(filename.ToString()), 0, VATT2UCStep, data, out errorMessage);

        }

        /// <summary>
        /// Sets the upconvert path settings for VATT1UC & VATT2UC for all steps in dB
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="outputConnector">Fixed as Connector type RFIOOut1 in CAL_UI.exe</param>
        /// <param name="VATT2UCStep"></param>
        /// <param name="data"></param>
        /// <param name="errorMessage"></param>
        /// <param name="isVATT3UCAtMaxAtten">Option to set based on outut power conditions</param>
        public void AttenPathUCResponseSet(int channel, Connector outputConnector, int VATT2UCStep, bool isVATT3UCAtMaxAtten, List<double> data, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_UC_ATTEN_PATH_RESPONSE");

            if (outputConnector == Connector.P1)
            {
                filename.Append("_TX");
            }
            else
            {
                filename.Append("_TXRX");
            }

            // The data is written starting at position 1 of the step column, leaving the setting
            // at position 0. isVATT3UCAtMaxAtten is not used in choosing the table.
            SetColumn(GetCalFile(filename.ToString()), VATT2UCStep, data, out errorMessage, 1);

        }


        public List<double> AmpPathUCResponseGetSweep(int channel, Connector outputConnector, int VATT2UCStep, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (!(VATT2UCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT2UC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_UC_AMP_PATH_RESPONSE");

            // P1 reads through the helper, which appends "_TXRX" and adds the amp
            // path offset, falling back to "_TX" if that table cannot be read. Other connectors
            // read "_TXRX" directly with no offset.
            if (outputConnector == Connector.P1)
            {
                // In here, we are fetching a column only, but we need to skip the first data start (channel column) se we pass 1 to ColumnsOrRowsToSkip var
                return FetchOffsetResponseSweep(filename, AmpPathUCOffsetGet, channel, GetColumn, VATT2UCStep, out errorMessage, 1);
            }
            else
            {
                filename.Append("_TXRX");
                return GetColumn(GetCalFile(filename.ToString()), VATT2UCStep, out errorMessage);
            }

        }



        public double AmpPathUCResponseGet(int channel, Connector outputConnector, int frequencyFlatnessIndex, int VATT2UCStep, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (!(VATT2UCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT2UC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            // The accepted range is 0..400, the rows of the 401-row table. Unlike the DC path, the
            // index is passed through without a +2 shift.
            if (!(frequencyFlatnessIndex.InRange(0, 400)))
            {
                throw new ArgumentOutOfRangeException("Invalid frequency index. Valid frequency indeces include values from 1 to 400 only!", new Exception());
            }

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_UC_AMP_PATH_RESPONSE");

            if (outputConnector == Connector.P1)
            {
                // The helper tries "_TXRX" with the offset first and falls back to "_TX" without
                // it.
                return FetchOffsetResponsePoint(filename, AmpPathUCOffsetGet, channel, VATT2UCStep, frequencyFlatnessIndex, out errorMessage);

            }
            else
            {
                filename.Append("_TXRX");
                // Here the step is passed in the column argument position and the flatness index
                // in the row position, with no offset added.
                return GetValue(GetCalFile(filename.ToString()), VATT2UCStep, frequencyFlatnessIndex, out errorMessage);
            }

        }

        /// <summary>
        /// Sets the target power parameters for UC path
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="attenuationDB">Saves the required att. to achieve target output power</param>
        /// <param name="attenuationSetting">Written into the 2nd column row (point) which contains the final set att. (v) value.</param>
        /// <param name="errorMessage"></param>
        public void TargetPowerAMP1DCSet(int channel, double attenuationDB, double attenuationSetting, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // Set the required att. to achieve target output power
            // in the first column of the cal file.                   
            SetValue(GetCalFile("DC_FE_REFERENCE_PWR_PK"), channel - 1, 0, attenuationDB, out errorMessage);

            // Set the final attenuator setting value in the second column of the calfile.
            // The 0th att. value from the DAC is initially stored in the DAC, and this value is changed based on the
            // target output power- set in firmware.
            // We write this value from driver so that it can be retrieved later
            SetValue(GetCalFile("DC_FE_REFERENCE_PWR_PK"), channel - 1, 1, attenuationSetting, out errorMessage);
        }

        /// <summary>
        /// Gets the target power parameters for UC path
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="attenuationDB"></param>
        /// <param name="attenuationSetting"></param>
        /// <param name="errorMessage"></param>
        public void TargetPowerAMP1DCGet(int channel, out double attenuationDB, out double attenuationSetting, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // Get the required att. to achieve target output power
            // in the first column of the cal file.                   
            attenuationDB = GetValue(GetCalFile("DC_FE_REFERENCE_PWR_PK"), 0, channel - 1, out errorMessage);

            // Only the attenuation in dB is clamped, to 0..30. The setting value read below is
            // returned as stored.
            if (attenuationDB > 30.0)
            {
                attenuationDB = 30.0;
            }
            else if (attenuationDB < 0.0)
            {
                attenuationDB = 0.0;
            }

            // Get the final attenuator setting value in the second column of the calfile.
            // The 0th att. value from the DAC is initially stored in the DAC, and this value is changed based on the
            // target output power- set in firmware.
            // We write this value from driver so that it can be retrieved later
            attenuationSetting = GetValue(GetCalFile("DC_FE_REFERENCE_PWR_PK"), 1, channel - 1, out errorMessage);

        }

        /// <summary>
        /// Sets the default attenuation with and without coupler loss
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="attenuationDB">Saves the required att. to achieve target output power</param>
        /// <param name="attenuationSetting">Written into the 1st column row (point) which contains the final set att.</param>
        /// <param name="errorMessage"></param>
        public void DefaultAttenuationVATT2DCSet(int channel, double attenuationDB, double attenuationSetting, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // Save att. for VATT2DC
            SetValue(GetCalFile("DC_VATT2DC_DEFAULT"), channel - 1, 0, attenuationDB, out errorMessage);

            // Save the actual attenuator setting value
            SetValue(GetCalFile("DC_VATT2DC_DEFAULT"), channel - 1, 1, attenuationSetting, out errorMessage);

        }

        /// <summary>
        /// Gets the default attenuation with and without coupler loss
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="attenuationDB"></param>
        /// <param name="attenuationSetting"></param>
        /// <param name="errorMessage"></param>
        public void DefaultAttenuationVATT2DCGet(int channel, out double attenuationDB, out double attenuationSetting, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // Get att. for VATT2DC
            attenuationDB = GetValue(GetCalFile("DC_VATT2DC_DEFAULT"), 0, channel - 1, out errorMessage);

            // The dB value is clamped to 0..30. For example, a stored 31.2 returns 30.0 and a
            // stored -0.4 returns 0.0.
            if (attenuationDB > 30.0)
            {
                attenuationDB = 30.0;
            }
            else if (attenuationDB < 0.0)
            {
                attenuationDB = 0.0;
            }

            // Get the actual attenuator setting value
            attenuationSetting = GetValue(GetCalFile("DC_VATT2DC_DEFAULT"), 1, channel - 1, out errorMessage);

        }

        /// <summary>
        /// Sets the default attenuation with and without coupler loss
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="attenuationDB">Saves the required att. to achieve target output power</param>
        /// <param name="attenuationSetting">Written into the 1st column row (point) which contains the final set att.</param>
        /// <param name="errorMessage"></param>
        public void DefaultAttenuationVATT3DCSet(int channel, double attenuationDB, double attenuationSetting, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // Save att. for VATT3DC
            SetValue(GetCalFile("DC_VATT3DC_DEFAULT"), channel - 1, 0, attenuationDB, out errorMessage);

            // Save the actual attenuator setting value
            SetValue(GetCalFile("DC_VATT3DC_DEFAULT"), channel - 1, 1, attenuationSetting, out errorMessage);

        }

        /// <summary>
        /// Gets the default attenuation with and without coupler loss
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="attenuationDB"></param>
        /// <param name="attenuationSetting"></param>
        /// <param name="errorMessage"></param>
        public void DefaultAttenuationVATT3DCGet(int channel, out double attenuationDB, out double attenuationSetting, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // Get att. for VATT3DC
            attenuationDB = GetValue(GetCalFile("DC_VATT3DC_DEFAULT"), 0, channel - 1, out errorMessage);

            // The same 0..30 clamp is applied. The setting value is returned unclamped.
            if (attenuationDB > 30.0)
            {
                attenuationDB = 30.0;
            }
            else if (attenuationDB < 0.0)
            {
                attenuationDB = 0.0;
            }

            // Get the actual attenuator setting value
            attenuationSetting = GetValue(GetCalFile("DC_VATT3DC_DEFAULT"), 1, channel - 1, out errorMessage);

        }

        /// <summary>
        /// Sets the downconvert path settings for VATT1DC, VATT2DC, VATT3DC for a particular step in dB.
        /// Fine tunes the attenuator setting by using the 2nd column and 2-3 rows respectively for the DCAttResponse cal file.
        /// Coupler loss is included.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="VATT1DCStep"></param>
        /// <param name="VATT2DCStep"></param>
        /// <param name="VATT3DCStep"></param>
        /// <param name="VATT1DCSetting"></param>
        /// <param name="VATT2DCSetting"></param>
        /// <param name="VATT3DCSetting"></param>
        /// <param name="inputConnector">Fixed as Connector type RFIOIn1 in CAL_UI.exe</param>
        /// <param name="errorMessage"></param>
        public void AttenPathDCSettingsSet(int channel, int VATT1DCStep, int VATT2DCStep, int VATT3DCStep, double VATT1DCSetting, double VATT2DCSetting, double VATT3DCSetting, Connector inputConnector, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (!(VATT1DCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT1DC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            if (!(VATT2DCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT2DC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            if (!(VATT3DCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT3DC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }


            if (!(VATT1DCSetting.InRange(-5.0, 5.0)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT1DC VVA setting. Valid attenuation steps from -5 to 5 only!", new Exception());
            }


            if (!(VATT2DCSetting.InRange(-5.0, 5.0)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT2DC VVA step setting. Valid attenuation steps from -5 to 5 only!", new Exception());
            }

            if (!(VATT3DCSetting.InRange(-5.0, 5.0)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT3DC VVA step setting. Valid attenuation steps from -5 to 5 only!", new Exception());
            }


            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_DC_ATTEN_RESPONSE");

            // Only connector value 1 gets the "_TXRX" suffix. Other connectors write the base
            // table directly.
            if ((int)inputConnector == 1)
            {
                filename.Append("_TXRX");
            }


            // We set all 3 column cells row "VATT1DCStep+VATT2DCStep+VATT3DCStep"

            int step = VATT1DCStep + VATT2DCStep + VATT3DCStep;

            // The three cells are written one after another. If the second or third write throws,
            // the earlier ones have already been applied to the first table. For the "_TXRX"
            // table, the catch then rewrites all three in the table without the suffix; a base
            // table has nothing to fall back to, so its exception reaches the caller.
            try
            {


                // VATT1DC
                SetValue(GetCalFile(filename.ToString()), 0, step, VATT1DCSetting, out errorMessage);

                // VATT2DC
                SetValue(GetCalFile(filename.ToString()), 1, step, VATT2DCSetting, out errorMessage);

                // VATT3DC
                SetValue(GetCalFile(filename.ToString()), 2, step, VATT3DCSetting, out errorMessage);
            }
            catch (CIUException) when ((int)inputConnector == 1)
            {
                // Five characters are removed, the length of "_TXRX", to fall back to the base
                // table name. An exception from this retry is not caught and reaches the caller.
                filename.Remove(filename.Length - 5, 5);

                SetValue(GetCalFile(filename.ToString()), 0, step, VATT1DCSetting, out errorMessage);
                SetValue(GetCalFile(filename.ToString()), 1, step, VATT2DCSetting, out errorMessage);
                SetValue(GetCalFile(filename.ToString()), 2, step, VATT3DCSetting, out errorMessage);
            }

            catch (FileNotFoundException) when ((int)inputConnector == 1)
            {
                // This is the same fallback as for CIUException: strip "_TXRX" and write all three
                // settings to the base table.
                filename.Remove(filename.Length - 5, 5);
                SetValue(GetCalFile(filename.ToString()), 0, step, VATT1DCSetting, out errorMessage);
                SetValue(GetCalFile(filename.ToString()), 1, step, VATT2DCSetting, out errorMessage);
                SetValue(GetCalFile(filename.ToString()), 2, step, VATT3DCSetting, out errorMessage);
            }
        }

        /// <summary>
        /// Sets the downconvert path settings for VATT1DC, VATT2DC, VATT3DC for all dB steps.
        /// Fine tunes the attenuator setting by using the 2nd column and 2-3 rows respectively for the DCAttResponse cal file.
        /// Coupler loss is included.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="column"></param>
        /// <param name="VATT1DCSetting"></param>
        /// <param name="VATT2DCSetting"></param>
        /// <param name="VATT3DCSetting"></param>
        /// <param name="inputConnector">Fixed as Connector type RFIOIn1 in CAL_UI.exe</param>
        /// <param name="errorMessage"></param>
        public void AttenPathDCSettingsSet(int channel, int column, double VATT1DCSetting, double VATT2DCSetting, double VATT3DCSetting, Connector inputConnector, out IInternalMessage errorMessage)
        {



            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (!(VATT1DCSetting.InRange(-5.0, 5.0)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT1DC VVA setting. Valid attenuation steps from -5 to 5 only!", new Exception());
            }


            if (!(VATT2DCSetting.InRange(-5.0, 5.0)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT2DC VVA step setting. Valid attenuation steps from -5 to 5 only!", new Exception());
            }

            if (!(VATT3DCSetting.InRange(-5.0, 5.0)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT3DC VVA step setting. Valid attenuation steps from -5 to 5 only!", new Exception());
            }

            //  Least significant dB is 1(VATT1DCStep)    
            //  column = VATT2DCStep + VATT3DCStep
            //  rows = 0(VATT1DC), 1(VATT2DC), 2(VATT3DC)

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_DC_ATTEN_RESPONSE");

            if ((int)inputConnector == 1)
            {
                filename.Append("_TXRX");
            }


            // This overload addresses the column directly instead of summing steps, with the same
            // three-row layout and the same fallback to the unsuffixed table.
            try
            {

                // VATT1DC
                SetValue(GetCalFile(filename.ToString()), 0, column, VATT1DCSetting, out errorMessage);

                // VATT2DC
                SetValue(GetCalFile(filename.ToString()), 1, column, VATT2DCSetting, out errorMessage);

                // VATT3DC
                SetValue(GetCalFile(filename.ToString()), 2, column, VATT3DCSetting, out errorMessage);
            }

            catch (CIUException) when ((int)inputConnector == 1)
            {
                // The "_TXRX" suffix is removed so that the retry targets the base table.
                filename.Remove(filename.Length - 5, 5);
                SetValue(GetCalFile(filename.ToString()), 0, column, VATT1DCSetting, out errorMessage);
                SetValue(GetCalFile(filename.ToString()), 1, column, VATT2DCSetting, out errorMessage);
                SetValue(GetCalFile(filename.ToString()), 2, column, VATT3DCSetting, out errorMessage);
            }

            catch (FileNotFoundException) when ((int)inputConnector == 1)
            {
                // This is the same strip-and-retry as the CIUException branch.
                filename.Remove(filename.Length - 5, 5);
                SetValue(GetCalFile(filename.ToString()), 0, column, VATT1DCSetting, out errorMessage);
                SetValue(GetCalFile(filename.ToString()), 1, column, VATT2DCSetting, out errorMessage);
                SetValue(GetCalFile(filename.ToString()), 2, column, VATT3DCSetting, out errorMessage);
            }


        }

        /// <summary>
        /// Sets the downconvert path settings for VATT1DC, VATT2DC, VATT3DC for a particular step in dB.
        /// Coupler loss is included.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="VATT1DCStep"></param>
        /// <param name="VATT2DCStep"></param>
        /// <param name="VATT3DCStep"></param>
        /// <param name="data"></param>
        /// <param name="inputConnector">Fixed as Connector type RFIOIn1 in CAL_UI.exe</param>
        /// <param name="errorMessage"></param>
        public void AttenPathDCResponseSet(int channel, int VATT1DCStep, int VATT2DCStep, int VATT3DCStep, List<double> data, Connector inputConnector, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (!(VATT1DCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT1DC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            if (!(VATT2DCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT2DC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            if (!(VATT3DCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT3DC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_DC_ATTEN_RESPONSE");

            if ((int)inputConnector == 1)
            {
                filename.Append("_TXRX");
            }


            // The column is the sum of the three attenuator steps; the first 3 rows are skipped.

            int step = VATT1DCStep + VATT2DCStep + VATT3DCStep;

            // The response data is written starting at row 3. Rows 0..2 of the column hold the
            // VATT settings written by AttenPathDCSettingsSet and are left alone.
            try
            {
                SetColumn(GetCalFile(filename.ToString()), step, data, out errorMessage, 3);
            }
            catch (CIUException) when ((int)inputConnector == 1)
            {
                // The retry uses the base table name after the five-character suffix is removed.
                filename.Remove(filename.Length - 5, 5);
                SetColumn(GetCalFile(filename.ToString()), step, data, out errorMessage, 3);
            }
            catch (FileNotFoundException) when ((int)inputConnector == 1)
            {

                // This is the same retry against the base table.
                filename.Remove(filename.Length - 5, 5);
                SetColumn(GetCalFile(filename.ToString()), step, data, out errorMessage, 3);
            }

            



        }

     

        /// <summary>
        /// Sets the downconvert path settings for VATT1DC, VATT2DC, VATT3DC for all steps in dB.
        /// Fetches the column (42 points) that is associated with the calulated att. (v) value (for target output power).
        /// This function used to set the total attenuation response.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="column"></param>
        /// <param name="inputConnector"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public void AttenPathDCResponseSet(int channel, int column, List<double> data, Connector inputConnector, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }


            //  Least significant dB is 1(VATT1DCStep)            
            //  column = VATT2DCStep + VATT3DCStep
            //  startAt is 3 to skip the first 3 rows (VATT1DC, VATT2DC, VATT3DC settings)

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_DC_ATTEN_RESPONSE");

            if ((int)inputConnector == 1)
            {
                filename.Append("_TXRX");
            }


            // The column is addressed directly, and writing again starts at row 3 to keep the
            // three settings rows intact.
            try
            {
                SetColumn(GetCalFile(filename.ToString()), column, data, out errorMessage, 3);
            }
            catch (CIUException) when ((int)inputConnector == 1)
            {
                // This falls back to the base table after removing "_TXRX".
                filename.Remove(filename.Length - 5, 5);
                SetColumn(GetCalFile(filename.ToString()), column, data, out errorMessage, 3);
            }

            catch (FileNotFoundException) when ((int)inputConnector == 1)
            {
                // This is the same fallback for a missing file.
                filename.Remove(filename.Length - 5, 5);
                SetColumn(GetCalFile(filename.ToString()), column, data, out errorMessage, 3);
            }





        }

        /// <summary>
        /// Fetches the row that is associated with the provided frequency index.
        /// This function used to measure power using the total attenuation response.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="frequencyIndex"></param>
        /// <param name="inputConnector"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public List<double> AttenPathDCResponseGetAttenuationSweep(int channel, int frequencyIndex, Connector inputConnector, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // The allowed range here (0..402, the rows of the 403-row table) is wider than in the
            // point getters (1..400), because a raw row number is passed straight through with no
            // +2 shift.
            if (!(frequencyIndex.InRange(0, 402)))
            {
                throw new ArgumentOutOfRangeException("Invalid frequency index. Valid frequency indeces include values from 1 to 400 only!", new Exception());
            }

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_DC_ATTEN_RESPONSE");

            // RFInput selects the front path, which adds the DC antenna offset. Rows are
            // read whole, so no leading entries are skipped.
            if (inputConnector == Connector.RFInput)
            {
                // In here, we are fetching a row only, no leading data is skipped
                return FetchOffsetResponseSweep(filename, AttenPathDCOffsetGet, channel, GetRow, frequencyIndex, out errorMessage, 0);
            }
            else
            {

                filename.Append("_TXRX");
              
                // If the "_TXRX" table cannot be read, the catch strips the suffix and execution
                // falls through to the base table read at the end.
                try
                {
                    return GetRow(GetCalFile(filename.ToString()), frequencyIndex, out errorMessage);
                }

                catch (CIUException)
                {
                    filename.Remove(filename.Length - 5, 5);

                   
                }

                catch (FileNotFoundException)
                {
                    filename.Remove(filename.Length - 5, 5);

                   
                }

                // This is reached only after a catch, with the name already reduced to the base
                // table.
                return GetRow(GetCalFile(filename.ToString()), frequencyIndex, out errorMessage);
            }

        }

        public List<double> AttenPathDCResponseGetFrequencySweep(int channel, int columnNumber, Connector inputConnector, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // Columns 0..90 are accepted, the 91 columns of the table: summed step totals up to 90.
            if (!(columnNumber.InRange(0, 90)))
            {
                throw new ArgumentOutOfRangeException("Invalid column number. Valid column numbers from 0 to 90 only!", new Exception());
            }

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_DC_ATTEN_RESPONSE");

            // The front path skips 3 leading entries when adding the offset, which keeps the three
            // VATT setting cells at the top of each column unchanged.
            if (inputConnector == Connector.RFInput)
            {
                // In here, we are fetching a column only, but we need to skip the first data start (channel column) se we pass 3 to ColumnsOrRowsToSkip var
                return FetchOffsetResponseSweep(filename, AttenPathDCOffsetGet, channel, GetColumn, columnNumber, out errorMessage, 3);
            }
            else
            {

                filename.Append("_TXRX");

                // On failure, the suffix is stripped and the last line reads the base table.
                try
                {
                    return GetColumn(GetCalFile(filename.ToString()), columnNumber, out errorMessage);
                }

                catch (CIUException)
                {
                    filename.Remove(filename.Length - 5, 5);

                   
                }

                catch (FileNotFoundException)
                {
                    filename.Remove(filename.Length - 5, 5);

                   
                }

                // The name has already been reduced to the base table by one of the catches.
                return GetColumn(GetCalFile(filename.ToString()), columnNumber, out errorMessage);
            }

        }


        public double AttenPathDCResponseGet(int channel, int frequencyFlatnessIndex, int VATT1DCStep, int VATT2DCStep, int VATT3DCStep, Connector inputConnector, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (!(VATT1DCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT1DC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            if (!(VATT2DCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT2DC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }

            if (!(VATT3DCStep.InRange(0, 30)))
            {
                throw new ArgumentOutOfRangeException("Invalid VATT3DC attenuation step setting. Valid attenuation steps from 0 to 30 only!", new Exception());
            }


            if (!(frequencyFlatnessIndex.InRange(1, 400)))
            {
                throw new ArgumentOutOfRangeException("Invalid frequency index. Valid frequency indeces include values from 1 to 400 only!", new Exception());
            }

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_DC_ATTEN_RESPONSE");

            // The three step values are summed into a single column index, so different
            // combinations with the same total share one column. For example, 5 + 10 + 3 and 18 +
            // 0 + 0 both address column 18.
            int step = VATT1DCStep + VATT2DCStep + VATT3DCStep;

            if (inputConnector == Connector.RFInput)
            {
                // The frequency index is shifted by 2 to get past the leading rows of the DC
                // attenuation table. With the allowed range 1..400, index 1 lands on position 3,
                // the first one after the three VATT setting entries at 0..2.
                return FetchOffsetResponsePoint(filename, AttenPathDCOffsetGet, channel, step, frequencyFlatnessIndex + 2, out errorMessage);
            }
            else
            {
                filename.Append("_TXRX");

                try
                {
                    // The non-front connectors read the "_TXRX" table first, with no antenna
                    // offset added.
                    return GetValue(GetCalFile(filename.ToString()), step, frequencyFlatnessIndex + 2, out errorMessage);
                }

                catch (CIUException)
                {
                    filename.Remove(filename.Length - 5, 5);

                    
                }

                catch (FileNotFoundException)
                {
                    filename.Remove(filename.Length - 5, 5);

                    
                }

                // This line is reached only after one of the catches has removed the suffix. A
                // successful try returns earlier.
                return GetValue(GetCalFile(filename.ToString()), step, frequencyFlatnessIndex + 2, out errorMessage);
            }

        }

        public double AttenPathDCResponseGet(int channel, int frequencyFlatnessIndex,int columnIndex, Connector inputConnector, out IInternalMessage errorMessage)
        {
  
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }



            if (!(frequencyFlatnessIndex.InRange(1, 400)))
            {
                throw new ArgumentOutOfRangeException("Invalid frequency index. Valid frequency indeces include values from 1 to 400 only!", new Exception());
            }

            StringBuilder filename = new StringBuilder("CH");
            filename.Append(channel.ToString());
            filename.Append("_CUSTIF_DC_ATTEN_RESPONSE");

         

            if (inputConnector == Connector.RFInput)
            {
                // Here the column is given directly instead of being built from three step values.
                // The row is still shifted by 2, as in the step-based overload.
                return FetchOffsetResponsePoint(filename, AttenPathDCOffsetGet, channel, columnIndex, frequencyFlatnessIndex + 2, out errorMessage);
            }
            else
            {
                filename.Append("_TXRX");

                try
                {
                    return GetValue(GetCalFile(filename.ToString()), columnIndex, frequencyFlatnessIndex + 2, out errorMessage);
                }

                catch (CIUException)
                {
                    filename.Remove(filename.Length - 5, 5);
                }

                catch (FileNotFoundException)
                {
                    filename.Remove(filename.Length - 5, 5);
                }

                // This is reached only after a catch has stripped "_TXRX" from the name.
                return GetValue(GetCalFile(filename.ToString()), columnIndex, frequencyFlatnessIndex + 2, out errorMessage);
            }

        }

        #region Methods for offset correction in cal file

        /// <summary>
        /// Sets the UC antenna offset from the total attenuation in dB
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="value"></param>
        /// <param name="errorMessage"></param>
        public void AttenPathUCOffsetSet(int channel, double value, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // In CUSTIF_UC_OFFSET_TXFRONT, index 0 holds the atten path offset and index 1 holds
            // the amp path offset, one entry per channel at channel - 1.
            SetValue(GetCalFile("CUSTIF_UC_OFFSET_TXFRONT"), channel - 1, 0, value, out errorMessage);
        }

        /// <summary>
        /// Sets the UC antenna offset from the total up conversion gain in dB
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="value"></param>
        /// <param name="errorMessage"></param>
        public void AmpPathUCOffsetSet(int channel, double value, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            SetValue(GetCalFile("CUSTIF_UC_OFFSET_TXFRONT"), channel - 1, 1, value, out errorMessage);
        }

        /// <summary>
        /// Sets the DC antenna offset from the total attenuation in dB
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="value"></param>
        /// <param name="errorMessage"></param>
        public void AttenPathDCOffsetSet(int channel, double value, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            SetValue(GetCalFile("CUSTIF_DC_OFFSET_RXFRONT"), channel - 1, 0, value, out errorMessage);
        }


        /// <summary>
        /// Gets the UC antenna offset from the total attenuation in dB
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public double AttenPathUCOffsetGet(int channel, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // The read passes 0 and channel - 1 in the opposite argument order to the setter.
            return GetValue(GetCalFile("CUSTIF_UC_OFFSET_TXFRONT"), 0, channel - 1, out errorMessage);
        }


        /// <summary>
        /// Gets the UC antenna offset from the total up conversion in dB
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public double AmpPathUCOffsetGet(int channel, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            return GetValue(GetCalFile("CUSTIF_UC_OFFSET_TXFRONT"), 1, channel - 1, out errorMessage);
        }

        /// <summary>
        /// Gets the DC antenna offset from the total attenuation in dB
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public double AttenPathDCOffsetGet(int channel, out IInternalMessage errorMessage)
        {
            if (!(channel.InRange(1, 9)))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            // The DC offset table has only index 0 in use. FetchOffsetResponseSweep and
            // FetchOffsetResponsePoint use this value for the front DC path.
            return GetValue(GetCalFile("CUSTIF_DC_OFFSET_RXFRONT"), 0, channel - 1, out errorMessage);
        }




        #endregion

        #region Helper methods

        /// <summary>
        /// Fetches the response list for all attenuator settings in a particular signal path in the GUI after adding antenna offset.
        /// This function can be used for either rows or columns, for the list, with steps being either rows or columns.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="getOffset">Delegate that calls either UC or DC antenna offset method</param>
        /// <param name="channel"></param>
        /// <param name="getColumnOrRow">Delegate that calls either GetColumn() or GetRow() method</param>
        /// <param name="columnOrRow"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        protected List<double> FetchOffsetResponseSweep(StringBuilder filename, OffsetMethod getOffset, int channel, GetColumnOrRow getColumnOrRow, int columnOrRow, out IInternalMessage errorMessage, int columnsOrRowsToSkip = 0)
        {

            // Both delegates are used on the success path, and getColumnOrRow is used again on the
            // fallback paths, so both are checked before anything is read.
            if ((getOffset == null) || (getColumnOrRow == null))
            {
                // The error is reported through errorMessage instead of being thrown. The caller
                // gets a single 0.0 entry back, so a one-element list here can mean a missing
                // delegate rather than real data.
                ArgumentNullException exception = new ArgumentNullException(null, "One of the delegates getOffset or getColumnOrRow is null");
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, MethodBase.GetCurrentMethod().Name, null, 0, 0, 0, 0, exception.ToString());

                return new List<double> { 0.0 };
            }

            // The StringBuilder passed in is changed in place: "_TXRX" is appended here and may be
            // stripped or replaced below. Callers pass the base name without a connector suffix
            // and should not reuse the builder afterwards.
            try
            {
                // This add, type distinctions are required in order for the GUI to parse the names properly
                filename.Append("_TXRX");

                // The offset is read before the table. If the offset read throws a CIUException or
                // FileNotFoundException, control still goes to the fallback below even though the
                // table itself was never tried.
                double offset = getOffset(channel, out errorMessage);

                List<double> data = getColumnOrRow(GetCalFile(filename.ToString()), columnOrRow, out errorMessage);

                // The cached antenna offset is added to each response value,
                // skipping the leading entries that do not hold response data.

                for (int i = columnsOrRowsToSkip; i < data.Count; i++)
                {
                    data[i] += offset;

                }

                return data;
            }

            catch (CIUException)
            {
                filename.Remove(filename.Length - 5, 5);
                // "UC" in the name is the only thing that separates upconvert tables from
                // downconvert tables here. Renaming a table so that this substring appears or
                // disappears changes which name is tried.
                if (filename.ToString().Contains("UC"))
                {
                    filename.Append("_TX");
                }

                return getColumnOrRow(GetCalFile(filename.ToString()), columnOrRow, out errorMessage);
            }

            catch (FileNotFoundException)
            {

                filename.Remove(filename.Length - 5, 5);
                if (filename.ToString().Contains("UC"))
                {
                    filename.Append("_TX");
                }

                return getColumnOrRow(GetCalFile(filename.ToString()), columnOrRow, out errorMessage);
            }


        }

        /// <summary>
        /// Fetches the response value of a specific point (row & column). Can be used to fetch response of any frequency point
        /// and attenuator setting in a particular signal path in the GUI after adding antenna offset
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="getOffset">Delegate that calls either UC or DC antenna offset method</param>
        /// <param name="channel"></param>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        protected double FetchOffsetResponsePoint(StringBuilder filename, OffsetMethod getOffset, int channel, int column, int row, out IInternalMessage errorMessage)
        {
            // Only the offset delegate needs checking here, because the point read calls GetValue
            // directly.
            if (getOffset == null)
            {
                ArgumentNullException exception = new ArgumentNullException(null, "Delegate getOffset is null");
                // The error goes out through errorMessage and the method returns 0.0, which cannot
                // be told apart from a real stored 0.0 without checking errorMessage.
                errorMessage = new GeneralInternalMessage(exception.GetType().FullName, MethodBase.GetCurrentMethod().Name, null, 0, 0, 0, 0, exception.ToString());

                return 0.0;
            }


            // As in the sweep helper, the caller's StringBuilder gains "_TXRX" and may then have
            // it stripped or swapped for "_TX". The builder's final text depends on which path
            // ran.
            try
            {
                // This add, type distinctions are required in order for the GUI to parse the names properly
                filename.Append("_TXRX");

                // The offset comes from the channel's row of the front offset table. The response
                // value and the offset are simply added, so a stored 12.0 with an offset of -0.3
                // returns 11.7.
                double offset = getOffset(channel, out errorMessage);

                double data = GetValue(GetCalFile(filename.ToString()), column, row, out errorMessage);

                // The cached antenna offset is added to the response value.


                return data + offset;
            }

            catch (CIUException)
            {
                // The last five characters are removed, which must be the "_TXRX" appended above
                // for the base name to come back intact.
                filename.Remove(filename.Length - 5, 5);
                if (filename.ToString().Contains("UC"))
                {
                    filename.Append("_TX");
                }

                return GetValue(GetCalFile(filename.ToString()), column, row, out errorMessage);
            }

            catch (FileNotFoundException)
            {

                filename.Remove(filename.Length - 5, 5);
                if (filename.ToString().Contains("UC"))
                {
                    filename.Append("_TX");
                }
                return GetValue(GetCalFile(filename.ToString()), column, row, out errorMessage);
            }

           
        }

        #endregion



    }

}
