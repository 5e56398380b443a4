// Stand-in for XNA's StorageDevice and StorageContainer: a container is a real folder under the save root.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        /// <summary>Where containers are made; tests point it at a temporary folder.</summary>
        public static string SaveRoot { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Blocks");

        /// <summary>The one device, handed out by Guide.BeginShowStorageDeviceSelector.</summary>
        internal static StorageDevice Current { get; private set; } = new StorageDevice();

        public static event EventHandler<EventArgs> DeviceChanged;

        public bool IsConnected { get; private set; } = true;

        /// <summary>Opens the folder &lt;SaveRoot&gt;/&lt;name&gt;, creating it. Its Path ends with a separator, so the
        /// game's "\\" joins name files inside it.</summary>
        public StorageContainer OpenContainer(string titleName)
        {
            string dir = Path.Combine(SaveRoot, titleName);
            Directory.CreateDirectory(dir);
            return new StorageContainer(dir + Path.DirectorySeparatorChar);
        }

        /// <summary>The console line RemoveStorage: the device is removed (IsConnected false) and DeviceChanged is raised; a later
        /// selector gives a fresh device on the same save root, as if it were put back.</summary>
        internal static void Remove()
        {
            Current.IsConnected = false;
            Current = new StorageDevice();
            DeviceChanged?.Invoke(null, EventArgs.Empty);
        }

        internal static void ResetForTest() { Current = new StorageDevice(); DeviceChanged = null; }
    }

    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string path) { Path = path; }
        public string Path { get; }
        public void Dispose() { }
    }
}
