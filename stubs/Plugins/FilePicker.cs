// Stand-in for Xam.Plugin.FilePicker: the picker asks the person at the screen for a file path.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath, string fileName, byte[] dataArray)
        {
            FilePath = filePath;
            FileName = fileName;
            DataArray = dataArray;
        }

        public string FilePath { get; }
        public string FileName { get; set; }
        public byte[] DataArray { get; set; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile();
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new FilePickerImplementation();

        class FilePickerImplementation : IFilePicker
        {
            public Task<FileData> PickFile()
            {
                // A typed line replaces the device's picker dialog; a blank line counts as cancel
                // and gives null, as in the plugin.
                string path = StandInDevice.Ask("Pick a file (path, empty line to cancel):");
                if (string.IsNullOrWhiteSpace(path))
                    return Task.FromResult<FileData>(null);
                path = path.Trim();
                return Task.FromResult(new FileData(path, Path.GetFileName(path), File.ReadAllBytes(path)));
            }
        }
    }
}
