using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using E7770CalFileLibrary.ErrorQueue;
using E7770CalFileLibrary.Interface;
using Keysight.UXM.Platform.CIU;

namespace E7770CalFileLibrary
{
    /// <summary>
    /// Power Information:
    ///
    /// Class to handle section (4) based on M9470A_SoftwareArchitecture-v0.5.docx.
    ///
    /// LO Drive Information -
    /// These are five CalFiles with the following propoerties. The file name matches the
    /// SCPI call from which this information is used.
    /// 1. CUSTIF_LO_DRIVE                      The LO Drive Value for a given channel (1 by 9)
    /// 2. CUSTIF_LO_POWER                      The LO Power value for a given channel (1 by 9)
    /// 3. UC_IF_TARGET_PK_POWER                The Target Peak Power for the Upconverter
    /// 4. CUSTIF_UPCONVERTER_REFERENCE         A 400 times 9 array reprenting the detcor measurement per channel.
    /// 5. CUSTIF_DOWNCONVERTER_REFERENCE       A 800 times 9 array reprenting the detcor measurement per channel,
    ///                                         appended with the 400 values of the gain values per channel.
    ///
    /// This class holds 5 data files:
    /// Each of these filenames must match the name spec in the M9470A_SoftwareArchitecture-v0.5.docx.
    ///
    /// Internal using class to encapsulate methods used to put data into the class format and also read
    /// and write to actual cal files in the CIU flash. The goal to hide the
    /// methods as much as possible is to try expose a simplistic API. The constructor accepts a
    /// LocalStoragePath value to facilitate the Ex storage method of the library.
    /// </summary>
    internal class PowerInfo : FileHandler, IProvidePowerInfo
    {
        protected List<CalFile> CalFiles;

        internal PowerInfo(ICIUChannelCalibration calibrationStorage, bool enableLocalStorage, string localStoragePath, CalFileLibrary parent) : base(calibrationStorage, enableLocalStorage, localStoragePath, parent)
        {
            // These shapes are channel-by-row (9 x N), the transpose of the flatness files in
            // FrequencyInfo. The reference files are 400 columns for the upconverter and 800 for
            // the downconverter.
            CalFiles = new List<CalFile>
            {
                new CalFile("CUSTIF_LO_DRIVE",
                            9,
                            1, 0x53),

                new CalFile("CUSTIF_LO_POWER",
                            9,
                            1, 0x54),

                new CalFile("UC_IF_TARGET_PK_POWER",
                            2,
                            1, 0x55),

                new CalFile("CUSTIF_UPCONVERTER_REFERENCE",
                            9,
                            400, 0x56),

                new CalFile("CUSTIF_DOWNCONVERTER_REFERENCE",
                            9,
                            800, 0x57)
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
            return CalFiles.FirstOrDefault(file => file.Name == name);
        }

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
                try
                {
                    GetFullCalFile(calFile.Name, fullPathName);
                }
                catch (CIUException ex)
                {
                    Console.WriteLine(@"CIU Exception caught in PowerInfo.ReadAllFilesFromFlash: {0}", ex.ToString());
                }
            }
        }

        /// <summary>
        /// No Need for Custom Dispose because it is accomplished in base FileHandler Class.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// The LO power file is 9 x 1, so each channel's row holds a single value.
        /// </summary>
        public void LoPowerSet(int channel, double value, out IInternalMessage errorMessage)
        {
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            SetRow(GetCalFile("CUSTIF_LO_POWER"), 
                   channel - 1, 
                   new List<double>{value}, out errorMessage);
        }

        public double LoPowerGet(int channel, out IInternalMessage errorMessage)
        {
			if (!channel.InRange(1, 9))
			{
				throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
			}

            return GetValue(
                GetCalFile("CUSTIF_LO_POWER"), 
                0, 
                channel - 1, out errorMessage);
        }

        /// <summary>
        /// This "detector value" is stored in CUSTIF_LO_DRIVE.
        /// </summary>
        public void LoDetectorValueSet(int channel, double value, out IInternalMessage errorMessage)
        {
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            SetRow(
                GetCalFile("CUSTIF_LO_DRIVE"),
                channel - 1, 
                new List<double> { value }, 
                out errorMessage);
        }

        public double LoDetectorValueGet(int channel, out IInternalMessage errorMessage)
        {
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            return GetValue(
                GetCalFile("CUSTIF_LO_DRIVE"), 
                0, 
                channel - 1, 
                out errorMessage);
        }

        /// <summary>
        /// The enum value is used directly as the row number, so it must be 0 or 1 to fit the 2-row
        /// file.
        /// </summary>
        public void TargetPowerSet(SystemSetup systemSetup, double value, out IInternalMessage errorMessage)
        {
            SetRow(GetCalFile("UC_IF_TARGET_PK_POWER"), 
                (int)systemSetup, 
                new List<double>{ value }, 
                out errorMessage);
        }
        
        public double TargetPowerGet(SystemSetup systemSetup, out IInternalMessage errorMessage)
        {
            return GetRow(
                GetCalFile("UC_IF_TARGET_PK_POWER"), 
                (int)systemSetup, 
                out errorMessage)[0];
        }

		/// <summary>
		/// Array positions 0 - 399 are detector readings per channel
		/// Array positions 400 - 799, available for downconverter only, contain gain values per channel
		/// </summary>
		/// <param name="channel"></param>
		/// <param name="isUpconvert"></param>
		/// <param name="detectorReadings"></param>
		/// <param name="gains"></param>
		/// <param name="errorMessage"></param>
		public void CableAlignDetectorReferenceSet(int channel, bool isUpconvert, List<double> detectorReadings, List<double> gains, out IInternalMessage errorMessage)
        {
            errorMessage = null;

            if (!channel.InRange(1, 9))
            {
                //Not expected to actually see this in runtime, it's like an assertion.
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            CalFile calFile;
            if (isUpconvert)
            {
                calFile = GetCalFile("CUSTIF_UPCONVERTER_REFERENCE");
            }
            else
            {
                calFile = GetCalFile("CUSTIF_DOWNCONVERTER_REFERENCE");
            }

			// The loop goes over every column. Columns 0-399 take detector readings; columns 400
			// and up exist only in the downconverter file and take gains[i-400]. The lists need at
			// least 400 entries each, and a short list throws ArgumentOutOfRangeException.
			for (int i = 0; i < calFile.ColCount; i++)
			{
				if (i < 400)
				{
					// Here the arguments are written as (channel row, column). The getters below
					// pass (index, channel) instead, so the two sides use different argument
					// orders.
					SetValue(calFile, channel - 1, i, detectorReadings[i], out errorMessage);
				}
                else
                {
					if (!isUpconvert) //Applies to Downconverter Only
					{
						SetValue(calFile, channel - 1, i, gains[i-400], out errorMessage);
					}
				}
			}
        }

		/// <summary>
		/// Array positions 0 - 399 are available for both upconverter and downconnverter. Contains detector reafings per channel
		/// Array positions 400 - 799, available for downconverter only, contain gain values per channel
		/// </summary>
		/// <param name="channel"></param>
		/// <param name="isUpconvert"></param>
		/// <param name="detectorReadings"></param>
		/// <param name="gains"></param>
		/// <param name="errorMessage"></param>
		public void CableAlignDetectorReferenceGetAll(int channel, bool isUpconvert, out List<double> detectorReadings, out List<double> gains, out IInternalMessage errorMessage)
        {
            errorMessage = null;
            detectorReadings = new List<double>();
            gains = new List<double>();

            if (!channel.InRange(1, 9))
            {
                //Not expected to actually see this in runtime, it's like an assertion.
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            CalFile calFile;
            if (isUpconvert)
            {
                calFile = GetCalFile("CUSTIF_UPCONVERTER_REFERENCE");
            }
            else
            {
                calFile = GetCalFile("CUSTIF_DOWNCONVERTER_REFERENCE");
            }

			// A read failure for one index records 0.0 and moves on, so the returned lists always
			// have full length (400 readings, plus 400 gains for the downconverter).
			for (int i = 0; i < calFile.ColCount; i++)
			{
				if (i < 400)
				{
                    try
                    {
						detectorReadings.Add(GetValue(calFile, i, channel - 1, out errorMessage));
                    }
                    catch (CIUException)
                    {
                        detectorReadings.Add(0.0);
                    }
                    catch (FileNotFoundException)
                    {
                        detectorReadings.Add(0.0);
                    }
                    
                }
                else
                {
                    if (!isUpconvert) //Applies to Downconverter Only
                    {
                        try
                        {
							gains.Add(GetValue(calFile, i, channel - 1, out errorMessage));
						}
                        catch (CIUException)
                        {
                            gains.Add(0.0);
                        }
                        catch (FileNotFoundException)
                        {
                            gains.Add(0.0);
                        }
                    }
				}
			}
        }

        public void CableAlignDetectorReferenceGet(
            int channel, 
            bool isUpconvert, 
            int frequencyIndex, out double detectorReading, out double gain, out IInternalMessage errorMessage)
        {
            errorMessage = null;

            // The index is 1-based, so index 1 reads column 0 and index 400 the last detector
            // reading.
            if (!frequencyIndex.InRange(1, 400))
            {
                throw new ArgumentOutOfRangeException("Invalid frequency index. Valid frequency indeces include values from 1 to 400 only!", new Exception());
            }

            if (!channel.InRange(1, 9))
            {
                //Not expected to actually see this in runtime, it's like an assertion.
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            CalFile calFile;
            if (isUpconvert)
            {
                calFile = GetCalFile("CUSTIF_UPCONVERTER_REFERENCE");
            }
            else
            {
                calFile = GetCalFile("CUSTIF_DOWNCONVERTER_REFERENCE");
            }

            try
            {
                detectorReading = GetValue(calFile, frequencyIndex - 1, channel - 1, out errorMessage);
                // The gain is read at column frequencyIndex - 1 + 400 even for the upconverter
                // file, which has only 400 columns.
                gain = GetValue(calFile, frequencyIndex - 1 + 400, channel - 1, out errorMessage);
            }
            catch (CIUException)
            {
                detectorReading = 0.0;
                gain = 0.0;
            }
            catch (FileNotFoundException)
            {
                detectorReading = 0.0;
                gain = 0.0;
            }
        }
    }
}
