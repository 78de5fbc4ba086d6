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
    /// Frequency Information:
    ///
    /// Class to handle section (3) based on M9470A_SoftwareArchitecture-v0.5.docx.
    ///
    /// Channel Calibration Data
    /// Each CIU gets (maximum) nine channels: 1 - 9 of calibration data.
    /// Each channel holds an upconversion and a downconversion definition.
    ///
    /// This class holds 4 data files:
    /// 1. Channel Definition -    A 9 X 3 array for Upconversion and Downconversion. Each channel row contains
    ///                            [LO, RF Min, RF Max].
    /// 2. Flatness Frequency Index - This is a 400 * 9 array of doubles that corrolates important
    ///                               frequency information. Within a channel for an upconversion or
    ///                               a downconversion operation, there are a maximum 400 potential
    ///                               target frequencies (channel * 400 data points returned).
    /// Each of these filenames must match the name spec in the M9470A_SoftwareArchitecture-v0.5.docx.
    ///
    /// Internal using class to encapsulate methods used to put data into the class format and also read
    /// and write to actual cal files in the CIU flash. The goal to hide the
    /// methods as much as possible is to try expose a simplistic API. The constructor accepts a
    /// LocalStoragePath value to facilitate the Ex storage method of the library.
    /// </summary>
    internal class FrequencyInfo : FileHandler, IProvideFrequencyInfo
    {
        /// <summary>
        /// List of type CalFile to set the object filename, row count, column count, and object id per cal file.
        /// Ensures conformance between SCPI, Executable, and Device Object
        /// </summary>
        protected List<CalFile> CalFiles;

        /// <summary>
        /// constructor takes CIU calibration instance and pass into base class instance
        /// </summary>
        /// <param name="calibrationStorage">CIU that holds cal files</param>
        internal FrequencyInfo(ICIUChannelCalibration calibrationStorage, bool enableLocalStorage, string localStoragePath, CalFileLibrary parent) : base(calibrationStorage, enableLocalStorage, localStoragePath, parent)
        {
            // Each entry gives the file name, the two dimensions and the object id; the name is
            // the key that GetCalFile and the local-storage scan match on, so it must stay exactly
            // as written. The ids 0x4D to 0x50 continue into MiscInfo and PowerInfo, so a new file
            // needs an id not already used there.
            CalFiles = new List<CalFile>
            {
                new CalFile("CUSTIF_UC_CHANNEL_DEFINITION",
                            9,
                            3, 0x4D),

                new CalFile("CUSTIF_DC_CHANNEL_DEFINITION",
                            9,
                            3, 0x4E),

                new CalFile("CUSTIF_UC_FLATNESS_FREQ_INDEX",
                            400,
                            9, 0x4F),

                new CalFile("CUSTIF_DC_FLATNESS_FREQ_INDEX",
                            400,
                            9, 0x50)
            };
        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller that changes it changes what every other
        /// method of this instance sees.
        /// </summary>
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

        /// <summary>
        /// Yields null for an unknown name; most callers pass the result on without checking, so a
        /// misspelt name fails further down rather than here.
        /// </summary>
        public CalFile GetCalFile(string name)
        {
            return CalFiles.FirstOrDefault(file => file.Name == name);
        }


        /// <summary>
        /// Reads every file in the local storage path whose name matches one of the CalFile
        /// instances and stores its bytes into that CalFile.
        /// </summary>
        public void WriteLocalFilesToFlash()
        {
            // Only files whose bare name equals a CalFile name are taken; other files in the
            // folder are skipped. A missing folder makes Directory.GetFiles throw.
            string[] files = Directory.GetFiles(LocalStoragePath);
            if (files.Count() > 0)
            {
                foreach (string filename in files)
                {
                    string relativeName = Path.GetFileName(filename);
                    if (GetCalFile(relativeName) != null)
                    {
                        // The path is rebuilt from the folder and the bare name, which points to
                        // the same file GetFiles returned.
                        byte[] bytes = File.ReadAllBytes($"{LocalStoragePath}{Path.DirectorySeparatorChar}{relativeName}");
                        SetFullCalFile(GetCalFile(relativeName), bytes);
                    }
                }
            }
        }

        /// <summary>
        /// Each file is read on its own, so a CIUException for one file is written to the console
        /// and the loop carries on with the rest.
        /// </summary>
        public void ReadAllFilesFromFlash(string localPath)
        {
            foreach (CalFile calFile in CalFiles)
            {
                // The separator here is a fixed backslash, whereas WriteLocalFilesToFlash uses
                // Path.DirectorySeparatorChar.
                string fullPathName = $"{localPath}\\{calFile.Name}";
                try
                {
                    GetFullCalFile(calFile.Name, fullPathName);
                }
                catch (CIUException ex)
                {
                    Console.WriteLine(@"CIU Exception caught in FrequencyInfo.ReadAllFilesFromFlash: {0}", ex.ToString());
                }
            }
        }

        /// <summary>
        /// No Need for Custom Dispose because it is accomplished in base FileHandler Class.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Channels are 1-based for callers and 0-based in storage. The first index picks the field
        /// (0 = LO, 1 = RF Min, 2 = RF Max) and the second picks the channel, so channel 3 RF Max
        /// reads GetValue(file, 2, 2).
        /// </summary>
        public double ChannelDefLOGet(int channel, bool isUpconvert, out IInternalMessage errorMessage)
        {
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (isUpconvert)
            {
                return GetValue(GetCalFile("CUSTIF_UC_CHANNEL_DEFINITION"), 0, channel - 1, out errorMessage);
            }
            else
            {
                return GetValue(GetCalFile("CUSTIF_DC_CHANNEL_DEFINITION"), 0, channel - 1, out errorMessage);
            }
        }

        public double ChannelDefRFMinGet(int channel, bool isUpconvert, out IInternalMessage errorMessage)
        {
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (isUpconvert)
            {
                return GetValue(GetCalFile("CUSTIF_UC_CHANNEL_DEFINITION"), 1, channel - 1, out errorMessage);
            }
            else
            {
                return GetValue(GetCalFile("CUSTIF_DC_CHANNEL_DEFINITION"), 1, channel - 1, out errorMessage);
            }
        }

        public double ChannelDefRFMaxGet(int channel, bool isUpconvert, out IInternalMessage errorMessage)
        {
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (isUpconvert)
            {
                return GetValue(GetCalFile("CUSTIF_UC_CHANNEL_DEFINITION"), 2, channel - 1, out errorMessage);
            }
            else
            {
                return GetValue(GetCalFile("CUSTIF_DC_CHANNEL_DEFINITION"), 2, channel - 1, out errorMessage);
            }
        }

        /// <summary>
        /// Writes the three values as one row in the order LO, RF Min, RF Max; ChannelDefLOGet,
        /// ChannelDefRFMinGet and ChannelDefRFMaxGet read them back at field indices 0, 1 and 2.
        /// </summary>
        public void ChannelDefinitionSet(int channel, bool isUpconvert, double lo, double rfMin, double rfMax, out IInternalMessage errorMessage)
        {
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            List<double> channelDefinitionSetters = new List<double> { lo, rfMin, rfMax };

            if (isUpconvert)
            {
                SetRow(GetCalFile("CUSTIF_UC_CHANNEL_DEFINITION"), channel - 1, channelDefinitionSetters, out errorMessage);
            }
            else
            {
                SetRow(GetCalFile("CUSTIF_DC_CHANNEL_DEFINITION"), channel - 1, channelDefinitionSetters, out errorMessage);
            }
        }

        /// <summary>
        /// Gives back the whole stored column of one channel, that is, every flatness frequency
        /// entry for that channel.
        /// </summary>
        public List<double> FlatnessFreqIndexGetAll(int channel, bool isUpconvert, out IInternalMessage errorMessage)
        {
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (isUpconvert)
            {
                return GetColumn(GetCalFile("CUSTIF_UC_FLATNESS_FREQ_INDEX"), channel - 1, out errorMessage);
            }
            else
            {
                return GetColumn(GetCalFile("CUSTIF_DC_FLATNESS_FREQ_INDEX"), channel - 1, out errorMessage);
            }
        }

        /// <summary>
        /// Both channel and index are 1-based here; index 400 on channel 9 reads GetValue(file,
        /// 8, 399), that is column 8, row 399.
        /// </summary>
        public double FlatnessFreqIndexGet(int channel, bool isUpconvert, int frequencyIndex, out IInternalMessage errorMessage)
        {
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }
            if (!frequencyIndex.InRange(1, 400))
            {
                throw new ArgumentOutOfRangeException("Invalid frequency index. Valid frequency indeces include values from 1 to 400 only!", new Exception());
            }

            if (isUpconvert)
            {
                return GetValue(GetCalFile("CUSTIF_UC_FLATNESS_FREQ_INDEX"), channel - 1, frequencyIndex - 1, out errorMessage);
            }
            else
            {
                return GetValue(GetCalFile("CUSTIF_DC_FLATNESS_FREQ_INDEX"), channel - 1, frequencyIndex - 1, out errorMessage);
            }
        }

        /// <summary>
        /// The trailing 0 is passed on to SetColumn unchanged. The length of data is not checked in
        /// this method.
        /// </summary>
        public void FlatnessFreqIndexSet(int channel, bool isUpconvert, List<double> data, out IInternalMessage errorMessage)
        {
            if (!channel.InRange(1, 9))
            {
                throw new ArgumentOutOfRangeException("Invalid channel number. Valid channels include channels from 1 to 9 only!", new Exception());
            }

            if (isUpconvert)
            {
                SetColumn(GetCalFile("CUSTIF_UC_FLATNESS_FREQ_INDEX"), channel - 1, data, out errorMessage, 0);
            }
            else
            {
                SetColumn(GetCalFile("CUSTIF_DC_FLATNESS_FREQ_INDEX"), channel - 1, data, out errorMessage, 0);
            }
        }
    }
}
