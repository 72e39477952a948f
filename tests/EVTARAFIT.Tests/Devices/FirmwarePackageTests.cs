/*
 * Builds small zip archives in a per-instance temporary folder and opens them through a minimal
 * subclass of FirmwarePackageBase. The tests check component lookup, the fields read from
 * PackageInfo.json, CopyTo, and the static revision helpers. One test covers a well-formed package
 * and the family name table. The other covers archives whose info file is missing, names an
 * unknown family, or lacks a revision. xUnit builds a new instance for each test, so each test
 * gets its own folder, which Dispose deletes with everything in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.SST;
using Ionic.Zip;
using Xunit;

namespace EVTARAFIT.Tests.Devices
{
    public class FirmwarePackageTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The tests open packages through this subclass, which adds nothing and only passes the
        /// zip path on to the base constructor.
        /// </summary>
        private class Package : FirmwarePackageBase
        {
            public Package(string zipFilePath)
                : base(zipFilePath)
            {
            }
        }

        public FirmwarePackageTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Writes a zip named by name into the test folder. A null packageInfoJson leaves out
        /// PackageInfo.json. Each component becomes an entry whose ASCII text is "content of " plus
        /// its entry name, which is the text the content assertions compare against.
        /// </summary>
        private string MakeZip(string name, string packageInfoJson, params string[] components)
        {
            string path = Path.Combine(_dir, name);
            using (var zip = new ZipFile())
            {
                if (packageInfoJson != null)
                {
                    zip.AddEntry("PackageInfo.json", packageInfoJson, Encoding.UTF8);
                }
                foreach (string component in components)
                {
                    zip.AddEntry(component, Encoding.ASCII.GetBytes("content of " + component));
                }
                zip.Save(path);
            }
            return path;
        }

        /// <summary>
        /// Size 3145728 is 3 × 1048576, so SizeMB is expected to be 3.0. This LocalPath containing
        /// ".locked" pairs with IsLocked true, while the plain "pkg.zip" in the other test pairs
        /// with false.
        /// </summary>
        private const string Info =
            "{\"SchemaVersion\":2,\"Family\":\"Tantor\",\"Revision\":17,\"DisplayVersion\":\"1.7.0\"," +
            "\"LocalPath\":\"/var/pkgs/FiberChek-17.locked.zip\",\"RemotePath\":\"fw/FiberChek-17.zip\"," +
            "\"NeedsDownload\":true,\"Size\":3145728}";

        [Fact]
        public void FirmwarePackage_ZipWithPackageInfo_ComponentsInfoFieldsCopyTo_RevisionAndFamilyUtils()
        {
            string path = MakeZip("FiberChek-17.zip", Info, "fw/app.bin");
            using (var package = new Package(path))
            {
                Assert.True(package.HasComponent("fw/app.bin"));
                Assert.False(package.HasComponent("fw/boot.bin"));
                Assert.Equal("content of fw/app.bin", Encoding.ASCII.GetString(package.GetComponent("fw/app.bin")));
                Assert.Null(package.GetComponent("fw/boot.bin"));

                Assert.Equal(2, package.SchemaVersion);
                Assert.Equal(FirmwareFamily.Tantor, package.Family);
                Assert.Equal(17, package.Revision);
                Assert.Equal("1.7.0", package.DisplayVersion);
                Assert.Equal("fw/FiberChek-17.zip", package.RemotePath);
                Assert.True(package.NeedsDownload);
                Assert.Equal(3.0, package.SizeMB);
                Assert.True(package.IsLocked);
                Assert.NotNull(package.PackageInfo);
                Assert.Equal("1.7.0", package.PackageInfo.GetString("DisplayVersion"));

                package.NeedsDownload = false;
                var dest = new PropertyMap();
                package.CopyTo(dest);
                Assert.Equal("FiberChek-17.locked.zip", dest.GetString("LocalPath"));
                Assert.False(dest.GetBool("NeedsDownload"));
                Assert.Equal(17, dest.GetInt("Revision"));
                Assert.Equal("Tantor", dest.GetString("Family"));
            }

            Assert.Equal("fw/FiberChek-17.zip", FirmwarePackageBase.GetPackageInfo(path).GetString("RemotePath"));
            Assert.Equal(17, FirmwarePackageBase.GetPackageRevision(path));

            // Each family in FirmwareFamilies must map to the package name at the same index and
            // back again, so the two arrays have to stay aligned. The lines after the loop expect
            // Unknown for "fiberchek" and "Unknown" as the display name of null.
            for (int i = 0; i < FirmwareFamilyUtils.FirmwareFamilies.Length; i++)
            {
                FirmwareFamily family = FirmwareFamilyUtils.FirmwareFamilies[i];
                Assert.Equal(FirmwareFamilyUtils.PackageNames[i], family.GetPackageName());
                Assert.Equal(family, FirmwareFamilyUtils.GetFamily(FirmwareFamilyUtils.PackageNames[i]));
            }
            Assert.Equal("OLP-82x/HD4ix", FirmwareFamilyUtils.GetDisplayName("OLP-82"));
            Assert.Equal("Unknown", FirmwareFamily.Unknown.GetPackageName());
            Assert.Equal(FirmwareFamily.Unknown, FirmwareFamilyUtils.GetFamily("fiberchek"));
            Assert.Equal("Unknown", FirmwareFamilyUtils.GetDisplayName(null));
        }

        [Fact]
        public void FirmwarePackage_MissingInfoFileOrFamily_FailsToOpen_RevisionIsMinusOne()
        {
            string noInfo = MakeZip("noinfo.zip", null, "fw/app.bin");
            string badFamily = MakeZip("bad.zip", "{\"Family\":\"Toaster\",\"Revision\":3}");
            string noRevision = MakeZip("norev.zip", "{\"Family\":\"Orca\",\"LocalPath\":\"pkg.zip\",\"Size\":0}");

            // A package without PackageInfo.json fails with some exception, while an unknown
            // family name must fail with ArgumentException in particular. An info file with a
            // family but no Revision or SchemaVersion still opens, and both are reported as -1.
            Assert.ThrowsAny<Exception>(() => new Package(noInfo));
            Assert.Throws<ArgumentException>(() => new Package(badFamily));
            using (var package = new Package(noRevision))
            {
                Assert.Equal(-1, package.Revision);
                Assert.Equal(-1, package.SchemaVersion);
                Assert.False(package.IsLocked);
            }

            // GetPackageRevision reports -1 instead of throwing for a missing info file, a missing
            // Revision field, a nonexistent path and a file that is not a zip. It still reads
            // Revision 3 from the archive whose family the constructor rejects, so it reads the
            // number without checking the family.
            Assert.Equal(-1, FirmwarePackageBase.GetPackageRevision(noInfo));
            Assert.Equal(-1, FirmwarePackageBase.GetPackageRevision(noRevision));
            Assert.Equal(-1, FirmwarePackageBase.GetPackageRevision(Path.Combine(_dir, "absent.zip")));
            Assert.Equal(3, FirmwarePackageBase.GetPackageRevision(badFamily));
            File.WriteAllText(Path.Combine(_dir, "junk.zip"), "not a zip");
            Assert.Equal(-1, FirmwarePackageBase.GetPackageRevision(Path.Combine(_dir, "junk.zip")));
        }
    }
}
