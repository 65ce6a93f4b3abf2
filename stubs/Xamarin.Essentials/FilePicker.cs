// Stand-in for Xamarin.Essentials.FilePicker and MediaPicker: there is no picker UI off the device.
// The files "picked" are named by settings: DRAVEBEX_PICK_FILES (paths separated by the system's
// path separator) and DRAVEBEX_CAMERA_PHOTO (one image). No setting means the user cancelled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        public static Task<IEnumerable<FileResult>> PickMultipleAsync()
        {
            var paths = Environment.GetEnvironmentVariable("DRAVEBEX_PICK_FILES");
            if (string.IsNullOrEmpty(paths))
                return Task.FromResult<IEnumerable<FileResult>>(null);
            return Task.FromResult<IEnumerable<FileResult>>(paths.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => new FileResult(p)).ToList());
        }
    }

    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync()
        {
            var path = Environment.GetEnvironmentVariable("DRAVEBEX_CAMERA_PHOTO");
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(path));
        }
    }
}
