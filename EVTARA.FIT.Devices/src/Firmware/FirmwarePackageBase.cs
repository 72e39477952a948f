/*
 * Reads a firmware package stored as a zip archive. The constructor opens the archive and extracts
 * PackageInfo.json into a property map, which fills the metadata properties of
 * FirmwarePackageInfoBase. The archive stays open so that later calls can pull other entries out
 * as byte arrays, until Dispose closes it. The static helpers read only the info entry from a
 * path, never keep the archive open, and hand back an empty map instead of throwing.
 */
using Ionic.Zip;
using EVTARA.FIT.SST;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace EVTARA.FIT.Devices.Firmware
{
    public abstract class FirmwarePackageBase : FirmwarePackageInfoBase, IFirmwarePackage
    {
        /// <summary>
        /// The open archive that every component lookup reads; this instance owns it and releases
        /// it in Dispose.
        /// </summary>
        protected ZipFile _zipFile;

        public FirmwarePackageBase(string zipFilePath)
        {
            // Must be assigned before GetComponent runs on the next lines, because GetComponent
            // reads it.
            _zipFile = ZipFile.Read(zipFilePath);
            _packageInfoJson = new PropertyMap();
            // A MemoryStream over a finished array starts at position 0, so no rewind is needed
            // here. If the info entry is missing, GetComponent returns null and this constructor
            // throws.
            using (var infoJson = new MemoryStream(GetComponent("PackageInfo.json")))
                infoJson.ReadJSON(_packageInfoJson);
            // PopulateFrom throws through Enum.Parse when the Family value is not a FirmwareFamily
            // name.
            PopulateFrom(_packageInfoJson);
            PackageInfo = _packageInfoJson;
        }

        public IPropertyMap PackageInfo { get; protected set; }

        public virtual bool HasComponent(string path)
        {
            // The archive indexer gives null for an absent entry, the same result that
            // GetComponent checks for.
            return _zipFile[path] != null;
        }

        public virtual byte[] GetComponent(string path)
        {
            var entry = _zipFile[path];
            if (entry == null)
                return null;
            // The capacity is sized from the uncompressed length so that the stream need not grow
            // while the entry is extracted.
            using (var compStream = new MemoryStream((int)entry.UncompressedSize + 10))
            {
                entry.Extract(compStream);
                // ToArray copies only the bytes that were written, not the spare capacity.
                return compStream.ToArray();
            }
        }

        public void Dispose()
        {
            _zipFile.Dispose();
        }

        /// <summary>
        /// Returns an empty map, never null, when the file or entry is absent. Because every
        /// exception is swallowed, a corrupt archive also yields an empty or partly read map.
        /// </summary>
        public static IPropertyMap GetPackageInfo(string packageFilePath)
        {
            var packageInfo = new PropertyMap();
            try
            {
                if (File.Exists(packageFilePath))
                {
                    using (var zipFile = ZipFile.Read(packageFilePath))
                    {
                        var entry = zipFile["PackageInfo.json"];
                        if (entry != null)
                        {
                            using (var compStream = new MemoryStream((int)entry.UncompressedSize + 10))
                            {
                                entry.Extract(compStream);
                                // Extract leaves the position at the end, so the stream is rewound
                                // before the JSON is parsed.
                                compStream.Seek(0, SeekOrigin.Begin);
                                compStream.ReadJSON(packageInfo);
                            }
                        }
                    }
                }
            }
            catch { }
            return packageInfo;
        }

        /// <summary>
        /// Returns -1 whenever no integer Revision can be read, for example when the file is
        /// missing.
        /// </summary>
        public static int GetPackageRevision(string packageFilePath)
        {
            var pkgInfo = FirmwarePackageBase.GetPackageInfo(packageFilePath);
            if (pkgInfo.CanGetInt("Revision"))
                return pkgInfo.GetInt("Revision");
            return -1;
        }
    }

    public abstract class FirmwarePackageInfoBase : IFirmwarePackageInfo
    {
        protected IPropertyMap _packageInfoJson;

        /// <summary>
        /// This constructor leaves _packageInfoJson null, so PopulateFrom must run before CopyTo.
        /// </summary>
        public FirmwarePackageInfoBase()
        {
        }

        public FirmwarePackageInfoBase(IPropertyMap packageInfoJson)
        {
            PopulateFrom(packageInfoJson);
        }

        /// <summary>
        /// SchemaVersion and Revision fall back to -1 when absent. Size is in bytes and divided by
        /// 2^20, so 5242880 gives 5.0.
        /// </summary>
        protected virtual void PopulateFrom(IPropertyMap packageInfoJson)
        {
            _packageInfoJson = packageInfoJson;
            SchemaVersion = -1;
            if (packageInfoJson.CanGetInt("SchemaVersion"))
                SchemaVersion = packageInfoJson.GetInt("SchemaVersion");
            Family = (FirmwareFamily)Enum.Parse(
                typeof(FirmwareFamily), packageInfoJson.GetString("Family"));
            Revision = -1;
            if (packageInfoJson.CanGetInt("Revision"))
                Revision = packageInfoJson.GetInt("Revision");
            DisplayVersion = packageInfoJson.GetString("DisplayVersion");
            LocalPath = packageInfoJson.GetString("LocalPath");
            RemotePath = packageInfoJson.GetString("RemotePath");
            NeedsDownload = packageInfoJson.GetBool("NeedsDownload");
            var bytes = packageInfoJson.GetInt("Size");
            SizeMB = bytes / 1048576.0;
        }

        public int SchemaVersion { get; protected set; }

        /// <summary>
        /// Changes the stored map itself before copying it. LocalPath is cut to its file name
        /// (C:\fw\orca.zip becomes orca.zip), and the current NeedsDownload is written in.
        /// </summary>
        public void CopyTo(IPropertyMap dest)
        {
            var path = Path.GetFileName(LocalPath);
            _packageInfoJson.SetString("LocalPath", path);
            _packageInfoJson.SetBool("NeedsDownload", NeedsDownload);
            _packageInfoJson.Copy(dest);
        }

        public FirmwareFamily Family { get; protected set; }
        public int Revision {get; protected set; }
        public string DisplayVersion { get; protected set; }
        public string LocalPath { get; set; }
        public string RemotePath { get; protected set; }
        public bool NeedsDownload { get; set; }
        public double SizeMB { get; protected set; }
        /// <summary>
        /// Strips only the last extension, so pkg.locked.zip is locked and pkg.locked is not. Path
        /// exceptions give false.
        /// </summary>
        public bool IsLocked 
        {
            get
            {
                if (String.IsNullOrEmpty(LocalPath))
                {
                    return false;
                }
                try
                {
                    return Path.GetFileNameWithoutExtension(LocalPath).EndsWith(".locked");
                }
                catch { }
                return false;
            }
        }
    }
}
