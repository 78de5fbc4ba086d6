/*
 * Coordinates four calibration-data handlers (attenuator, frequency, power, misc) over one
 * ICIUChannelCalibration store. Callers construct, then call Initialize to build the handlers.
 * They may then call DetectAndApplyCalFileFormat to swap in a legacy attenuator handler, and after
 * that use lookup, load, write-back and validity checks. The flash calibration timestamp, read
 * through MiscInfo, drives both the format decision and whether flash files are copied to the PC
 * folder; an unreadable timestamp becomes the 9999-01-01 sentinel. Methods switch the shared store
 * between flash and PC locations, so the location left behind depends on the last call made.
 */
using E7770CalFileLibrary.Interface;
using E7770CalFileLibrary.ErrorQueue;
using System.IO;
using System.Linq;
using System;
using System.Diagnostics;
using System.Reflection;
using Keysight.UXM.Platform.CIU;
using Keysight.InstrumentServices.Common.Domain;

namespace E7770CalFileLibrary
{
    /// <summary>
    /// This library supports a subset of the PNA product family.
    /// The term 'instrument' which is used in the description of some methods set/getParam refers to different PNA products.
    /// In the case of PXIe modules it must be the SCPI/HW name, for example: N5225A.
    /// In the case of M937x module it must be in the form of: M937xA_001.
    /// </summary>
    public class CalFileLibrary
    {
        public bool EnableLocalStorage = false;
        public string LocalStoragePath { get; private set; }

        public MessageQueue InternalMessageLog { get; set; }
        /// <summary>
        /// The store given to Initialize; every handler receives this same object, so the flash or
        /// PC location set on it here is the one they read and write.
        /// </summary>
        public ICIUChannelCalibration currentCIUChannelCalibration;

        public IProvideAttenuatorInfo AttenuatorInfo { get; private set; }
        public IProvideFrequencyInfo FrequencyInfo { get; private set; }
        public IProvidePowerInfo PowerInfo { get; private set; }
        public IProvideMiscInfo MiscInfo { get; private set; }
        public CalFileFormatVersion FormatVersion { get; private set; }

        /// <summary>
        /// Builds the local storage path under the common application data folder and creates that
        /// directory if absent, so construction touches the disk. The four handler properties stay
        /// null until Initialize runs.
        /// </summary>
        public CalFileLibrary()
        {
            string pathBegin = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            LocalStoragePath = pathBegin + @"\Keysight\S9100A\Temp\Calibration";
            InternalMessageLog = new MessageQueue();
            FormatVersion = CalFileFormatVersion.Unknown;

            if (!Directory.Exists(LocalStoragePath))
            {
                Directory.CreateDirectory(LocalStoragePath);
            }
        }

        /// <summary>
        /// Initializes the library for normal use. Must be called first thing after instantiating.
        /// </summary>
        /// <param name="libraryType">The type of instance to use, see also <see cref="LibraryType"/></param>
        /// <param name="calibrationStorage">The <see cref="ICIUChannelCalibration"/> object from a CPL command/HWIF to use</param>
        public void Initialize(LibraryType libraryType, ICIUChannelCalibration calibrationStorage, bool enableLocalStorage = false)
        {
            currentCIUChannelCalibration = calibrationStorage;
            Console.WriteLine("LocalStorageEnabled: " + enableLocalStorage.ToString());
            // Production selects the V1 and plain handler set; every other library type gets the
            // Ex set. All four handlers share the same store, local-storage flag, path and a
            // back-reference to this object.
            if (libraryType == LibraryType.Production)
            {
                AttenuatorInfo = new AttenuatorInfoV1(calibrationStorage, enableLocalStorage, LocalStoragePath, this);
                FrequencyInfo = new FrequencyInfo(calibrationStorage, enableLocalStorage, LocalStoragePath, this);
                PowerInfo = new PowerInfo(calibrationStorage, enableLocalStorage, LocalStoragePath, this);
                MiscInfo = new MiscInfo(calibrationStorage, enableLocalStorage, LocalStoragePath, this);
            }
            else
            {
                AttenuatorInfo = new AttenuatorInfoEx(calibrationStorage, enableLocalStorage, LocalStoragePath, this);
                FrequencyInfo = new FrequencyInfoEx(calibrationStorage, enableLocalStorage, LocalStoragePath, this);
                PowerInfo = new PowerInfoEx(calibrationStorage, enableLocalStorage, LocalStoragePath, this);
                MiscInfo = new MiscInfoEx(calibrationStorage, enableLocalStorage, LocalStoragePath, this);
            }
        }

        /// <summary>
        /// Does work only while the format is still Unknown, so once a version is set later calls
        /// return at once. It reads through MiscInfo, so Initialize must come first.
        /// </summary>
        public void DetectAndApplyCalFileFormat(LibraryType libraryType, ICIUChannelCalibration calibrationStorage, bool enableLocalStorage = false)
        {
            if (FormatVersion == CalFileFormatVersion.Unknown)
            {
                IInternalMessage errorMessage = null;

                CalFileFormatVersion formatVersion;
                double formatTimestamp = 0;
                // The flash timestamp serves as the reference. A format record whose timestamp
                // decodes to the same yyyyMMdd date is taken as the newer format, for example
                // 20200115 read from both places.
                DateTime flashTimeStamp = GetCalTimestamp(out errorMessage);

                MiscInfo.GetCalFileFormatVersion(out formatVersion, out formatTimestamp, out errorMessage);
                // If both timestamps are unreadable, both become 9999-01-01 and compare equal, so
                // the version from the format record is kept.
                if (ConvertToTimeStamp(formatTimestamp) == flashTimeStamp)
                {
                    FormatVersion = formatVersion;
                    return;
                }

                // Otherwise only the attenuator handler is replaced by the legacy one; the other
                // three keep the types Initialize chose.
                AttenuatorInfo = new AttenuatorInfoLegacy(calibrationStorage, enableLocalStorage, LocalStoragePath, this);
                FormatVersion = CalFileFormatVersion.Legacy;
            }
        }

        /// <summary>
        /// Find the object that is handling the file for retrieving data. 
        /// </summary>
        /// <param name="fileName">The name of the file to find. This would be things like pre_select.cal for example</param>
        /// <returns>An <see cref="IStoreCalFiles"/> that has information about the file, or null if it does not find the object</returns>
        public IStoreCalFiles GetStorageClass(String fileName)
        {
            // Handlers are probed in a fixed order, attenuator, frequency, power, then misc, so a
            // file name recognised by more than one handler resolves to the earliest.
            if (AttenuatorInfo.GetCalFile(fileName) != null)
            {
                return AttenuatorInfo;
            }
            if (FrequencyInfo.GetCalFile(fileName) != null)
            {
                return FrequencyInfo;
            }
            if (PowerInfo.GetCalFile(fileName) != null)
            {
                return PowerInfo;
            }
            if (MiscInfo.GetCalFile(fileName) != null)
            {
                return MiscInfo;
            }

            // No handler recognised the name, so a message with zero dimensions and indices goes
            // to InternalMessageLog.
            IInternalMessage vMessage = new GeneralInternalMessage(null, MethodBase.GetCurrentMethod().Name, fileName, 0, 0, 0, 0, "Could not find file in storage classes");
            InternalMessageLog.EnqueueMessage(vMessage);
            return null;
        }

        /// <summary>
        /// Same probe order as GetStorageClass, but yields a type and logs nothing when no handler
        /// matches.
        /// </summary>
        public Type GetStorageClassType(String fileName)
        {
            if (AttenuatorInfo.GetCalFile(fileName) != null)
            {
                return typeof(AttenuatorInfoV1);
            }
            if (FrequencyInfo.GetCalFile(fileName) != null)
            {
                return typeof(FrequencyInfo);
            }
            if (PowerInfo.GetCalFile(fileName) != null)
            {
                return typeof(PowerInfo);
            }
            if (MiscInfo.GetCalFile(fileName) != null)
            {
                return typeof(MiscInfo);
            }

            return null;
        }

        public void WriteAllLocalFilesToFlash()
        {
            // The location is switched to flash before any handler writes and is not switched
            // back, so the store stays on flash afterward.
            currentCIUChannelCalibration.SetLocation(FileSystemLocation.Flash);
            AttenuatorInfo.WriteLocalFilesToFlash();
            FrequencyInfo.WriteLocalFilesToFlash();
            PowerInfo.WriteLocalFilesToFlash();
            MiscInfo.WriteLocalFilesToFlash();
        }

        public void LoadCalibrationFromFlash(Channel channelInUse, String serial)
        {
            string pathBegin = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string pathDLL = pathBegin + @"\Keysight\S9100A\" + serial;
            // For serial X and a channel value printing as A, the target is the
            // CommonApplicationData folder plus Keysight\S9100A\X\Calibration\ChannelA, one of the
            // two folders ValidatePCPath creates.
            string fullPCPath = pathDLL + @"\" + "Calibration" + @"\" + "Channel" + channelInUse.ToString();
            ValidatePCPath(pathDLL);

            // These three serial values skip the flash read entirely; every serial still ends with
            // the store pointed at the PC folder.
            if ((serial != "V2") && (serial != "V2.1") && (serial != "V3"))
            {
                currentCIUChannelCalibration.SetLocation(FileSystemLocation.Flash);

                IInternalMessage errorMessage = null;

                // Files are copied only when the flash timestamp is newer than the CAL_TIMESTAMP
                // stored in the channel folder, or when either of the two cannot be read.
                if (IsLoadingNecessary(GetCalTimestamp(out errorMessage), GetPCTimeStamp(fullPCPath)))
                {
                    AttenuatorInfo.ReadAllFilesFromFlash(fullPCPath);
                    FrequencyInfo.ReadAllFilesFromFlash(fullPCPath);
                    PowerInfo.ReadAllFilesFromFlash(fullPCPath);
                    MiscInfo.ReadAllFilesFromFlash(fullPCPath);
                }

                InternalMessageLog.EnqueueMessage(errorMessage);
            }

            // Runs for every serial, leaving the store on the PC location rooted at the serial
            // folder rather than the channel subfolder.
            currentCIUChannelCalibration.SetLocation(FileSystemLocation.PC);
            currentCIUChannelCalibration.PCPath = pathDLL;
        }

        /// <summary>
        /// Creates Calibration, ChannelA and ChannelB under the root if missing; the existence
        /// checks make repeated calls change nothing.
        /// </summary>
        private void ValidatePCPath(string rootDir)
        {
            string formattedPath = string.Format(@"{0}\{1}", rootDir, "Calibration");
            if (!Directory.Exists(formattedPath))
                Directory.CreateDirectory(formattedPath);

            string pathA = string.Format(@"{0}\{1}", formattedPath, "ChannelA");
            string pathB = string.Format(@"{0}\{1}", formattedPath, "ChannelB");

            if (!Directory.Exists(pathA))
                Directory.CreateDirectory(pathA);
            if (!Directory.Exists(pathB))
                Directory.CreateDirectory(pathB);
        }

        /// <summary>
        /// Returns true when either date is the 9999 sentinel, or when the flash date is strictly
        /// later. Example: flash 2020-01-15 against PC 2020-01-10 loads, while equal dates do not.
        /// </summary>
        private bool IsLoadingNecessary(DateTime flashCalDate, DateTime pcCalDate)
        {
            if ((flashCalDate.Year != 9999) && (pcCalDate.Year != 9999))
            {
                if (DateTime.Compare(flashCalDate, pcCalDate) > 0)
                {
                    return true;
                }
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// The double is formatted with ToString and parsed as an eight-digit date, so 20200115
        /// gives 2020-01-15, while 20200115.5 or 20201301 fail to parse and give the 9999-01-01
        /// sentinel.
        /// </summary>
        private static DateTime ConvertToTimeStamp(double arg)
        {
            try
            {
                return DateTime.ParseExact(arg.ToString(), "yyyyMMdd", null);

            }
            catch (Exception)
            {
                return new DateTime(9999, 1, 1);
            }
        }
        /// <summary>
        /// A missing (CIUException) or unparsable (FormatException) timestamp gives the sentinel.
        /// </summary>
        private DateTime GetCalTimestamp(out IInternalMessage errorMessage)
        {
            errorMessage = null;
            try
            {
                // GetTimestamp fills errorMessage; exceptions other than the two caught below
                // reach the caller.
                double calTimestampDouble = MiscInfo.GetTimestamp(out errorMessage);
                return DateTime.ParseExact(calTimestampDouble.ToString(), "yyyyMMdd", null);
            }
            catch (CIUException exception)
            {
                Console.WriteLine("CIUException caught during Cal Timestamp file reading (Flash Timestamp file): " + exception.ToString());
                return new DateTime(9999, 1, 1);
            }
            catch (FormatException)
            {
                return new DateTime(9999, 1, 1);
            }
        }

        private DateTime GetPCTimeStamp(string pcPath)
        {
            try
            {
                var directories = new DirectoryInfo(pcPath);
                // FirstOrDefault returns null when no CAL_TIMESTAMP file exists, and .FullName
                // then throws NullReferenceException. That, a file too short for a double
                // (ArgumentException) and an unparsable date (FormatException) map to the
                // sentinel here; a missing directory still throws.
                byte[] timestampFileRead = File.ReadAllBytes(directories.GetFiles().FirstOrDefault(x => x.Name == "CAL_TIMESTAMP").FullName);
                // Only the first eight bytes are read, in the machine's byte order; any further
                // bytes in the file are ignored.
                double temp = BitConverter.ToDouble(timestampFileRead, 0);
                return DateTime.ParseExact(temp.ToString(), "yyyyMMdd", null);
            }
            catch (NullReferenceException exception)
            {
                Console.WriteLine("CIUException caught during Cal Timestamp file reading (PC Timestamp File): " + exception.ToString());
                return new DateTime(9999, 1, 1);
            }
            catch (ArgumentException)
            {
                return new DateTime(9999, 1, 1);
            }
            catch (FormatException)
            {
                return new DateTime(9999, 1, 1);
            }
        }

        /// <summary>
        /// Returns false only when fewer than 60 files are listed or a CIU, InvalidProgram or
        /// NotImplemented exception is caught; expiry is reported through message while still
        /// returning true.
        /// </summary>
        public bool IsCalibrationValid(double lifetimeYears, out string message)
        {
            const double daysInYear = 366;
            try
            {
                String[] files;
                currentCIUChannelCalibration.GetFiles(out files);
                if (files == null || files.Count() < 60)
                {
                    message = "Insufficient number of calibration files found.";
                    return false;
                }
                else
                {
                    IInternalMessage errorMessage = null;
                    DateTime timestamp = GetCalTimestamp(out errorMessage);
                    InternalMessageLog.EnqueueMessage(errorMessage);
                    // With lifetimeYears 2 the limit is 732 days: an age of 700 days is valid, 710
                    // (at least 701) warns of expiry within a month, and 733 counts as expired.
                    double diff = (DateTime.Today - timestamp).TotalDays;
                    // A 9999 sentinel date lies in the future and yields a negative age, so it is
                    // caught by its year rather than by diff.
                    if (timestamp.Year == 9999 || diff > daysInYear * lifetimeYears)
                    {
                        message = "Warning: Calibration has expired or timestamp file missing.";
                        return true;
                    }
                    else if (diff >= daysInYear * lifetimeYears - 31)
                    {
                        message = "Warning: Calibration will expire in a month.";
                        return true;
                    }
                    else
                    {
                        message = "Calibration valid.";
                        return true;
                    }
                }
            }
            catch (CIUException e)
            {
                message = e.Message;
                return false;
            }
            catch (InvalidProgramException e)
            {
                message = e.Message;
                return false;
            }
            catch (NotImplementedException e)
            {
                message = e.Message;
                return false;
            }
        }

        public static string LibraryVersion
        {
            // Reads the file version resource of the assembly that contains this class, anew on
            // every access.
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(CalFileLibrary)).Location).FileVersion; }
        }
    }
}
