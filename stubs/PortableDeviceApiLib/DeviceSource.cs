// Stand-in for the WPD driver layer of the Windows Portable Devices API: the devices are read
// from the file named by the environment variable PORTABLEDEVICEAPI_DEVICES_FILE, one device a line as
// "DeviceID|FriendlyName|ContentFolder|Description" (Description optional; blank lines and lines
// starting with '#' skipped). A device's content is the folder: its sub-folders and files are the
// device's folder and file objects under the root object "DEVICE".
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    internal sealed class DeviceEntry
    {
        public string DeviceId;
        public string FriendlyName;
        public string ContentFolder;
        public string Description;
    }

    internal static class DeviceSource
    {
        public const string SettingName = "PORTABLEDEVICEAPI_DEVICES_FILE";
        public const string RootObjectId = "DEVICE";
        internal const int E_FILE_NOT_FOUND = unchecked((int)0x80070002);

        /// <summary>
        /// Object IDs per content folder, kept for the life of the process like a device's
        /// persistent object IDs: ID to path relative to the folder, and back.
        /// </summary>
        private static readonly Dictionary<string, ObjectIdMap> _idMaps = new Dictionary<string, ObjectIdMap>(StringComparer.Ordinal);

        public static List<DeviceEntry> ReadDevices()
        {
            var result = new List<DeviceEntry>();
            string file = Environment.GetEnvironmentVariable(SettingName);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return result;
            }

            foreach (string line in File.ReadAllLines(file))
            {
                string text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#"))
                {
                    continue;
                }
                string[] fields = text.Split('|');
                if (fields.Length < 3)
                {
                    continue;
                }
                result.Add(new DeviceEntry
                {
                    DeviceId = fields[0].Trim(),
                    FriendlyName = fields[1].Trim(),
                    ContentFolder = fields[2].Trim(),
                    Description = fields.Length > 3 ? fields[3].Trim() : ""
                });
            }
            return result;
        }

        public static DeviceEntry Find(string deviceId)
        {
            DeviceEntry entry = ReadDevices().Find(d => d.DeviceId == deviceId);
            if (entry == null)
            {
                throw new COMException("No such device: " + deviceId, E_FILE_NOT_FOUND);
            }
            return entry;
        }

        public static ObjectIdMap GetIdMap(string contentFolder)
        {
            string root = Path.GetFullPath(contentFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            lock (_idMaps)
            {
                ObjectIdMap map;
                if (!_idMaps.TryGetValue(root, out map))
                {
                    map = new ObjectIdMap(root);
                    _idMaps.Add(root, map);
                }
                return map;
            }
        }
    }

    /// <summary>
    /// Gives each file and folder of a content folder an object ID ("DEVICE" for the folder
    /// itself) that stays with it when it is renamed.
    /// </summary>
    internal sealed class ObjectIdMap
    {
        private readonly Dictionary<string, string> _idToPath = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _pathToId = new Dictionary<string, string>(StringComparer.Ordinal);
        private int _nextId = 1;

        public ObjectIdMap(string root)
        {
            Root = root;
            _idToPath[DeviceSource.RootObjectId] = "";
            _pathToId[""] = DeviceSource.RootObjectId;
        }

        public string Root { get; private set; }

        public string IdOf(string relativePath)
        {
            lock (this)
            {
                string id;
                if (!_pathToId.TryGetValue(relativePath, out id))
                {
                    id = "o" + (_nextId++).ToString("X");
                    _pathToId[relativePath] = id;
                    _idToPath[id] = relativePath;
                }
                return id;
            }
        }

        /// <summary>
        /// The full path of an existing object; COMException when the ID is unknown or its object
        /// is gone.
        /// </summary>
        public string FullPathOf(string objectId)
        {
            string relativePath;
            lock (this)
            {
                if (objectId == null || !_idToPath.TryGetValue(objectId, out relativePath))
                {
                    throw new COMException("No such object: " + objectId, DeviceSource.E_FILE_NOT_FOUND);
                }
            }
            string full = relativePath.Length == 0 ? Root : Path.Combine(Root, relativePath);
            if (!File.Exists(full) && !Directory.Exists(full))
            {
                throw new COMException("No such object: " + objectId, DeviceSource.E_FILE_NOT_FOUND);
            }
            return full;
        }

        public string RelativePathOf(string fullPath)
        {
            return fullPath.Length <= Root.Length ? "" : fullPath.Substring(Root.Length + 1);
        }

        /// <summary>
        /// Moves the ID of an object (and of everything under it) to its new path.
        /// </summary>
        public void Moved(string oldRelativePath, string newRelativePath)
        {
            lock (this)
            {
                foreach (var pair in new List<KeyValuePair<string, string>>(_pathToId))
                {
                    if (pair.Key == oldRelativePath || pair.Key.StartsWith(oldRelativePath + Path.DirectorySeparatorChar))
                    {
                        string newPath = newRelativePath + pair.Key.Substring(oldRelativePath.Length);
                        _pathToId.Remove(pair.Key);
                        _pathToId[newPath] = pair.Value;
                        _idToPath[pair.Value] = newPath;
                    }
                }
            }
        }

        public void Removed(string relativePath)
        {
            lock (this)
            {
                foreach (var pair in new List<KeyValuePair<string, string>>(_pathToId))
                {
                    if (pair.Key == relativePath || pair.Key.StartsWith(relativePath + Path.DirectorySeparatorChar))
                    {
                        _pathToId.Remove(pair.Key);
                        _idToPath.Remove(pair.Value);
                    }
                }
            }
        }
    }
}
