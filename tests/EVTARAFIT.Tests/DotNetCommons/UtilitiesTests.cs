/*
 * Tests a set of small helpers. These cover PerfTimer's static timing table, DuplicateNameFixer's
 * numbering of names, files and directories, and Range and MutableRange bounds. Further checks
 * cover CovariantEventHandler dispatch, the inline PassThroughThreadMarshaller, GPSWatcher reading
 * a position from an environment variable, NativeWindowImpl hooking a form's window, and
 * DotNetLibrary's instance counters. PerfTimer and GPSWatcher hold static state, so the tests
 * reset or clear what they change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DotNetLibrary;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Native;
using EVTARA.FIT.DotNetCommons.Threading;
using Xunit;

namespace EVTARAFIT.Tests.DotNetCommons
{
    public class UtilitiesTests
    {
        [Fact]
        public void Utilities_PerfTimerDuplicateNameFixerRangeCovariantHandlerPassThroughMarshaller()
        {
            // PerfTimer records nothing while disabled, then one duration per Start/Stop
            PerfTimer.Clear();
            PerfTimer.IsEnabled = false;
            PerfTimer.Start("off");
            PerfTimer.Stop("off");
            Assert.False(PerfTimer.GetDurations().ContainsKey("off"));
            PerfTimer.IsEnabled = true;
            for (int i = 0; i < 2; i++)
            {
                PerfTimer.Start("work");
                Thread.Sleep(30);
                PerfTimer.Stop("work");
            }
            // Two Start/Stop pairs give two entries; checking a 30 ms sleep against 0.02 to 5
            // shows the values are in seconds.
            var durations = PerfTimer.GetDurations()["work"];
            Assert.Equal(2, durations.Count);
            Assert.All(durations, d => Assert.InRange(d, 0.02, 5));
            var report = new StringWriter();
            PerfTimer.PrintDurations(report);
            Assert.Contains("  work: ", report.ToString());
            // With only "work" recorded, the report is expected to span three non-empty lines, one
            // of them containing the indented "  work: ".
            Assert.Equal(3, report.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
            PerfTimer.Clear();
            PerfTimer.IsEnabled = false;

            // DuplicateNameFixer
            var fixer = new DuplicateNameFixer();
            // A name's first use passes unchanged, and later uses get " (1)", " (2)" and so on.
            Assert.Equal("a", fixer.Fix("a"));
            bool changed;
            Assert.Equal("a (1)", fixer.Fix("a", out changed));
            Assert.True(changed);
            Assert.Equal("a (2)", fixer.Fix("a"));
            // A name that already ends in " (1)" passes unchanged on first use; a repeat raises
            // that number to 2 rather than appending another suffix.
            Assert.Equal("b (1)", fixer.Fix("b (1)"));
            Assert.Equal("b (2)", fixer.Fix("b (1)"));
            // The constructor argument sets the first suffix number, so the second "c" becomes "c
            // (0)".
            var fromZero = new DuplicateNameFixer(0);
            fromZero.Fix("c");
            Assert.Equal("c (0)", fromZero.Fix("c"));
            // The number already in the name is raised: 9 becomes 10. In the next call, counting
            // starts at 2, "x (2)" is taken, and the result is "x (3)".
            Assert.Equal("x (10)", DuplicateNameFixer.FixSingleName("x (9)", 1));
            Assert.Equal("x (3)", DuplicateNameFixer.FixSingleName("x", 2, new[] { "x", "x (2)" }));
            string dir = Path.Combine(Path.GetTempPath(), "dnf_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            Directory.CreateDirectory(Path.Combine(dir, "sub (1)"));
            File.WriteAllText(Path.Combine(dir, "f.txt"), "");
            File.WriteAllText(Path.Combine(dir, "f (1).txt"), "");
            try
            {
                // "sub" and "sub (1)" both exist, so the result is "sub (2)"; for files the number
                // goes before the extension, and a name that does not exist yet comes back
                // unchanged.
                Assert.Equal(Path.Combine(dir, "sub (2)"), DuplicateNameFixer.FixDirectory(Path.Combine(dir, "sub"), 1));
                Assert.Equal(Path.Combine(dir, "f (2).txt"), DuplicateNameFixer.FixFile(Path.Combine(dir, "f.txt"), 1));
                Assert.Equal(Path.Combine(dir, "g.txt"), DuplicateNameFixer.FixFile(Path.Combine(dir, "g.txt"), 1));
            }
            finally
            {
                Directory.Delete(dir, true);
            }

            // Range
            var range = new Range<int>(1, 10);
            // Both bounds are inclusive: 1 and 10 are inside, 11 is not.
            Assert.True(range.ContainsValue(1) && range.ContainsValue(10));
            Assert.False(range.ContainsValue(11));
            Assert.True(range.ContainsRange(new Range<int>(2, 10)));
            // An inverted range such as 5 to 2 is not contained even though both of its ends lie
            // inside 1 to 10.
            Assert.False(range.ContainsRange(new Range<int>(5, 2)));
            Assert.False(new Range<int>(3, 1).IsValid());
            Assert.Equal("[1 - 10]", range.ToString());
            var mutable = new MutableRange<double>();
            mutable.Maximum = 2.5;
            Assert.True(mutable.ContainsValue(2.5));
            // A minimum above the maximum makes the range invalid without throwing.
            mutable.Minimum = 3;
            Assert.False(mutable.IsValid());

            // CovariantEventHandler: handlers for the declared args type or a more derived one
            var handler = new CovariantEventHandler<EventArgs>();
            var calls = new List<string>();
            EventHandler<EventArgs> general = (s, e) => calls.Add("general:" + s);
            EventHandler<ProgressEventArgs> progress = (s, e) => calls.Add("progress:" + e.Current);
            handler.Add(general);
            handler.Add(progress);
            // Both handlers run for ProgressEventArgs; after Remove only the progress handler
            // runs, and after RemoveAll nothing runs, which gives the three recorded calls.
            handler.Invoke("src", new ProgressEventArgs(3, 10));
            handler.Remove(general);
            handler.Invoke("src", new ProgressEventArgs(4, 10));
            handler.RemoveAll();
            handler.Invoke("src", new ProgressEventArgs(5, 10));
            Assert.Equal(new[] { "general:src", "progress:3", "progress:4" }, calls);

            // PassThroughThreadMarshaller runs everything inline on the caller's thread
            IThreadMarshaller marshaller = new PassThroughThreadMarshaller();
            int caller = Thread.CurrentThread.ManagedThreadId;
            Assert.False(marshaller.IsInvokeRequired());
            Assert.Equal(7, marshaller.Invoke(new Func<int, int, int>((a, b) => a + b), 3, 4));
            // This overload takes a timeout, which has no effect when the call runs inline.
            Assert.Equal("x", marshaller.Invoke(new Func<string>(() => "x"), TimeSpan.FromSeconds(1)));
            int ranOn = -1;
            marshaller.InvokeAsync(new Action(() => ranOn = Thread.CurrentThread.ManagedThreadId));
            Assert.Equal(caller, ranOn);
            bool delayed = false;
            // Even a one-hour delay runs at once, so the flag is already set on return.
            marshaller.DelayInvoke(() => delayed = true, TimeSpan.FromHours(1));
            Assert.True(delayed);
            // The thrown exception comes wrapped in TargetInvocationException with the original as
            // InnerException.
            var thrown = Assert.Throws<TargetInvocationException>(() => marshaller.Invoke(new Action(() => { throw new FormatException(); })));
            Assert.IsType<FormatException>(thrown.InnerException);
        }

        [Fact]
        public void GPSWatcher_ReportsPositionFromStandInSetting()
        {
            // The value is "latitude, longitude"; it is cleared in finally so other tests do not
            // see it.
            Environment.SetEnvironmentVariable("SYSTEM_DEVICE_POSITION", "47.5, -8.25");
            try
            {
                GPSWatcher.Start();
                // HasLocation is set asynchronously after Start, so the test polls for it.
                Assert.True(ThreadingTests.WaitFor(() => GPSWatcher.HasLocation));
                Assert.Equal(47.5, GPSWatcher.Latitude);
                Assert.Equal(-8.25, GPSWatcher.Longitude);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SYSTEM_DEVICE_POSITION", null);
            }
        }

        [Fact]
        public void NativeWindowImpl_CallbackSeesMessagesOfAssignedWindow_DisposeReleasesIt()
        {
            // (Destroying a handle the NativeWindowImpl created itself fails inside Mono's X11
            // driver, so only the attached-window path runs here.)
            var own = new NativeWindowImpl(true, "own window");
            Assert.NotEqual(IntPtr.Zero, own.Handle);

            var messages = new List<int>();
            using (var form = new Form())
            {
                IntPtr formHandle = form.Handle;
                // With false, no window of its own is created and Handle stays zero until
                // AssignHandle.
                var attached = new NativeWindowImpl(false);
                Assert.Equal(IntPtr.Zero, attached.Handle);
                attached.AssignHandle(formHandle);
                attached.WndProcCallback = (ref Message m) => { lock (messages) messages.Add(m.Msg); };
                form.Show();
                form.Invalidate();
                form.Update();
                // Pumps the queued messages so the callback sees the show and paint messages
                // before the assertions run.
                Application.DoEvents();
                Assert.Contains(0x0018, messages); // WM_SHOWWINDOW
                Assert.Contains(0x000F, messages); // WM_PAINT

                // Dispose detaches from the form: Handle returns to zero, the callback gets no
                // more messages, and the form keeps its own handle.
                attached.Dispose();
                Assert.Equal(IntPtr.Zero, attached.Handle);
                int seen = messages.Count;
                form.Invalidate();
                form.Update();
                Application.DoEvents();
                Assert.Equal(seen, messages.Count);
                Assert.Equal(formHandle, form.Handle);
            }
        }

        /// <summary>
        /// Used to check that counts go by exact type: a derived instance leaves ManagedClass's
        /// count at +2, not +3.
        /// </summary>
        private class DerivedManagedClass : ManagedClass
        {
        }

        [Fact]
        public void DotNetLibrary_ManagedClassAndManagedClass2_CountInstancesByExactType()
        {
            int before1 = ManagedClass.GetInstanceCount();
            int before2 = ManagedClass2.GetInstanceCount();
            using (var first = new ManagedClass())
            using (var second = new ManagedClass())
            using (var derived = new DerivedManagedClass())
            using (var child = first.GetManagedClass2())
            using (var other = second.GetManagedClass2())
            {
                Assert.NotSame(child, other);
                Assert.Equal(before1 + 2, ManagedClass.GetInstanceCount());
                Assert.Equal(before2 + 2, ManagedClass2.GetInstanceCount());
                GC.KeepAlive(derived);
            }
        }
    }
}
