// Stand-in for the PCLStorage library: the same calls doing real file work with System.IO in the device's data folder.
using System.IO;
using System.Threading.Tasks;
using Android.App;

namespace PCLStorage
{
    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public enum CreationCollisionOption { ReplaceExisting = 1, OpenIfExists = 3 }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public interface IFolder
    {
        Task<ExistenceCheckResult> CheckExistsAsync(string name);

        Task<IFile> GetFileAsync(string name);

        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
    }

    public interface IFile
    {
        Task<string> ReadAllTextAsync();

        Task WriteAllTextAsync(string contents);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();

        sealed class LocalFileSystem : IFileSystem
        {
            // Looked up on each use, so a device reset to another folder is followed.
            public IFolder LocalStorage => new Folder(Device.DataFolder);
        }

        sealed class Folder : IFolder
        {
            readonly string path;

            public Folder(string path)
            {
                this.path = path;
            }

            string Child(string name) => Path.Combine(path, name);

            public Task<ExistenceCheckResult> CheckExistsAsync(string name) =>
                Task.FromResult(File.Exists(Child(name)) ? ExistenceCheckResult.FileExists
                    : Directory.Exists(Child(name)) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);

            public Task<IFile> GetFileAsync(string name) =>
                File.Exists(Child(name)) ? Task.FromResult<IFile>(new LocalFile(Child(name)))
                    : Task.FromException<IFile>(new FileNotFoundException("File does not exist: " + Child(name)));

            public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
            {
                var file = Child(desiredName);
                // This stub defines only ReplaceExisting and OpenIfExists. PCLStorage also has
                // GenerateUniqueName and FailIfExists, and this method has no branch for them: any
                // other value opens an existing file as OpenIfExists does.
                if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(file))
                {
                    Directory.CreateDirectory(path);
                    File.WriteAllText(file, "");
                }
                return Task.FromResult<IFile>(new LocalFile(file));
            }
        }

        sealed class LocalFile : IFile
        {
            readonly string path;

            public LocalFile(string path)
            {
                this.path = path;
            }

            // Done at once: the app blocks on these, and a busy thread pool would stall them.
            public Task<string> ReadAllTextAsync() => Task.FromResult(File.ReadAllText(path));

            public Task WriteAllTextAsync(string contents)
            {
                File.WriteAllText(path, contents);
                return Task.CompletedTask;
            }
        }
    }
}
