// Stands in for XNA Game Studio 3.1's Microsoft.Xna.Framework.Storage (the console's storage
// device), which MonoGame does not have. The device is this machine's disk: each container is a
// real folder under StorageDevice.RootPath, which tests may point at a temporary folder.

using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        /// <summary>
        /// The folder that holds every container.
        /// </summary>
        public static string RootPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HarderPlatformer", "Storage");

        internal StorageDevice()
        {
        }

        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// Bytes free on the disk that holds RootPath.
        /// </summary>
        public long FreeSpace
        {
            get
            {
                Directory.CreateDirectory(RootPath);
                return new DriveInfo(Path.GetFullPath(RootPath)).AvailableFreeSpace;
            }
        }

        /// <summary>
        /// Creates the folder RootPath/titleName if needed and opens it.
        /// </summary>
        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(Directory.CreateDirectory(Path.Combine(RootPath, titleName)).FullName);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The container's folder.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Files are written straight to the folder, so there is nothing left to commit.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
