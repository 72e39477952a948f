/*
 * Runs WpdDevice against devices listed in a temporary text file. Each line gives an ID, a name, a
 * content folder and, optionally, a description, and both devices share one folder holding
 * Docs/readme.txt and log.txt. The first test walks, reads, writes, renames and deletes files and
 * checks each result on disk. The second checks the name fallback and how lookups of missing or
 * invalid paths fail. The constructor writes the folder and list and sets the environment variable
 * for every test, and Dispose deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EVTARA.FIT.Devices.WPD;
using Xunit;

namespace EVTARAFIT.Tests.Devices
{
    /// <summary>WpdDevice on the PortableDeviceApiLib stand-in, whose devices are folders listed in PORTABLEDEVICEAPI_DEVICES_FILE.</summary>
    public class WpdDeviceTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "wpd-" + Guid.NewGuid().ToString("N"));
        private readonly string _content;

        public WpdDeviceTests()
        {
            _content = Path.Combine(_dir, "content");
            Directory.CreateDirectory(Path.Combine(_content, "Docs"));
            File.WriteAllText(Path.Combine(_content, "Docs", "readme.txt"), "hello device");
            File.WriteAllText(Path.Combine(_content, "log.txt"), "log");
            string list = Path.Combine(_dir, "devices.txt");
            File.WriteAllLines(list, new[]
            {
                @"WPD\SCOPE_1|Scope Drive|" + _content,
                @"WPD\NONAME_2| |" + _content + "|Portable Scope"
            });
            Environment.SetEnvironmentVariable("PORTABLEDEVICEAPI_DEVICES_FILE", list);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void WpdDevice_ConnectNameWalkReadWriteRenameDelete()
        {
            using (var device = new WpdDevice(@"WPD\SCOPE_1"))
            {
                device.Connect();
                Assert.Equal("Scope Drive", device.FriendlyName);

                WpdFolderInfo root = device.GetFileSystemRoot();
                // The root's Path is the friendly name, and deeper paths add their segments after
                // a backslash.
                Assert.Equal("Scope Drive", root.Path);
                var children = root.GetChildren().ToList();
                Assert.Equal(new[] { "Docs", "log.txt" }, children.Select(c => c.Name));
                Assert.IsType<WpdFolderInfo>(children[0]);
                Assert.IsType<WpdFileInfo>(children[1]);

                WpdFileInfo readme = root.GetFile(@"Docs\readme.txt");
                Assert.Equal(@"Scope Drive\Docs\readme.txt", readme.Path);
                var read = new MemoryStream();
                readme.ReadToStream(read);
                Assert.Equal("hello device", Encoding.ASCII.GetString(read.ToArray()));

                WpdFolderInfo docs = root.GetFolder("Docs");
                // 10000 bytes whose values cycle through 0–255, so a dropped, repeated or
                // reordered stretch of the copy fails the comparison.
                byte[] data = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
                docs.WriteFromStream(new MemoryStream(data), "capture.bin");
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(_content, "Docs", "capture.bin")));

                WpdFileInfo capture = root.GetFile(@"Docs\capture.bin");
                // Rename updates this same WpdFileInfo's Path and leaves the file on disk only
                // under the new name.
                capture.Rename("renamed.bin");
                Assert.Equal(@"Scope Drive\Docs\renamed.bin", capture.Path);
                Assert.False(File.Exists(Path.Combine(_content, "Docs", "capture.bin")));
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(_content, "Docs", "renamed.bin")));
                Assert.NotNull(root.TryGetFile(@"Docs\renamed.bin"));

                capture.Delete();
                Assert.False(File.Exists(Path.Combine(_content, "Docs", "renamed.bin")));
                // After Delete only readme.txt is listed, even though docs was obtained before the
                // write, rename and delete.
                Assert.Equal(new[] { "readme.txt" }, docs.GetChildren().Select(c => c.Name));
            }
        }

        [Fact]
        public void WpdDevice_BlankNameFallsBackToDescription_MissingPathsNullOrThrow()
        {
            using (var device = new WpdDevice(@"WPD\NONAME_2"))
            {
                // No Connect call is made in this test, yet FriendlyName and the root are expected
                // to be available.
                Assert.Equal("Portable Scope", device.FriendlyName);
                WpdFolderInfo root = device.GetFileSystemRoot();

                // Try lookups return null for a missing leaf or a missing middle folder, and Get
                // lookups throw FileNotFoundException, also when GetFolder names a file. A blank
                // path throws ArgumentException even from TryGetFile.
                Assert.Null(root.TryGetFolder(@"Docs\Nope"));
                Assert.Null(root.TryGetFile(@"Nope\readme.txt"));
                Assert.Throws<FileNotFoundException>(() => root.GetFile(@"Docs\absent.txt"));
                Assert.Throws<FileNotFoundException>(() => root.GetFolder("log.txt"));
                Assert.Throws<ArgumentException>(() => root.TryGetFile(" "));
            }
        }
    }
}
