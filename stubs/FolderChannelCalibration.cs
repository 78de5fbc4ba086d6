// Stand-in for one instrument channel's calibration storage: the channel's flash is a folder on
// this machine, and the PC copy is PCPath\Calibration\Channel<A|B>. A backslash in a path it is
// handed is read as a folder separator, as the instrument's host does.
using System.IO;
using System.Linq;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.UXM.Platform.CIU
{
    public class FolderChannelCalibration : ICIUChannelCalibration
    {
        private readonly string flashFolder;
        private readonly Channel channel;
        private FileSystemLocation location = FileSystemLocation.Flash;

        public string PCPath { get; set; }

        public FolderChannelCalibration(string flashFolder, Channel channel)
        {
            this.flashFolder = flashFolder;
            this.channel = channel;
        }

        public void SetLocation(FileSystemLocation location)
        {
            this.location = location;
        }

        public void ReadFile(string fileName, out byte[] data)
        {
            data = File.ReadAllBytes(ExistingFile(fileName));
        }

        public void ReadFile(string fileName, string localPath)
        {
            string source = ExistingFile(fileName);
            string target = HostPath(localPath);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);
        }

        public void WriteFile(string fileName, byte[] data, bool overwrite)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(Path.Combine(Folder, fileName), data);
        }

        public void GetFiles(out string[] files)
        {
            files = Directory.Exists(Folder) ? Directory.GetFiles(Folder).Select(Path.GetFileName).ToArray() : new string[0];
        }

        private string Folder
        {
            get { return HostPath(location == FileSystemLocation.Flash ? flashFolder : PCPath + @"\Calibration\Channel" + channel); }
        }

        private string ExistingFile(string fileName)
        {
            string path = Path.Combine(Folder, fileName);
            if (!File.Exists(path))
            {
                throw new CIUException("Calibration file not found at " + location + ": " + fileName);
            }
            return path;
        }

        private static string HostPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
