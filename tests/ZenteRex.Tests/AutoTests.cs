/*
 * Runs the built program end to end: each test writes a control script into a fresh Rig folder,
 * starts ZenteRex.exe under mono on it, then checks the exit code, the result file and the files
 * on both sides. The Rig supplies the device and the folders but no window, as the program runs in
 * its own process. Run and Result share only the Rig's Root, the working folder, so the script and
 * result file names stay relative.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZenteRex.Tests
{
    /// <summary>
    /// Runs of a control file through the program's own start: ZenteRex.exe controlfile [host].
    /// </summary>
    public class AutoTests
    {
        /// <summary>
        /// A null host adds nothing after the control file name, since string concatenation turns
        /// null into an empty string. The test fails if the process still runs after 60 seconds.
        /// </summary>
        private static int Run(Rig r, string script, string host = null)
        {
            File.WriteAllText(Path.Combine(r.Root, "control.txt"), script);
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenteRex.exe") + "\" control.txt " + host);
            start.WorkingDirectory = r.Root;
            start.UseShellExecute = false;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(start))
            {
                Assert.True(p.WaitForExit(60000), "run did not end");
                return p.ExitCode;
            }
        }

        private static string Result(Rig r)
        {
            // Carriage returns are dropped so the expected texts can use \n alone.
            return File.ReadAllText(Path.Combine(r.Root, "result.txt")).Replace("\r", "");
        }

        [Fact]
        public void RunTransfersBothWaysDeletesAndSendsACommand()
        {
            using (Rig r = new Rig(null, false))
            {
                string fromDevice = r.DeviceFile("b.bin", 5000, new DateTime(2020, 1, 2, 3, 4, 6));
                r.DeviceFile("old.txt", 1, DateTime.Now);
                string local = Path.Combine(r.LocalDir, "a.bin");
                File.WriteAllBytes(local, new byte[3000]);
                // The script's host is port 1, yet the run reaches the device at r.Host, so the
                // host given on the command line wins. Download sends the local a.bin to the
                // device, and upload fetches the device's b.bin.
                string script =
                    "; every line the program reads\n" +
                    "host,127.0.0.1:1\n" +
                    "resultfile,result.txt\n" +
                    "timeout,300\n" +
                    "ignoreerror,0\n" +
                    "\n" +
                    "download,C:\\a.bin," + local + "\n" +
                    "upload,C:\\b.bin," + Path.Combine(r.LocalDir, "b.bin") + "\n" +
                    "delay,50\n" +
                    "delete,x,C:\\old.txt ; the first field is not read\n" +
                    "command,4,17\n";

                Assert.Equal(0, Run(r, script, r.Host));
                Assert.Equal("0\ndone\n", Result(r));
                Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(Path.Combine(r.DeviceDir, "a.bin")));
                Assert.Equal(File.ReadAllBytes(fromDevice), File.ReadAllBytes(Path.Combine(r.LocalDir, "b.bin")));
                // The fetched file keeps the device file's write time, not the time of the
                // transfer.
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 6), File.GetLastWriteTime(Path.Combine(r.LocalDir, "b.bin")));
                Assert.False(File.Exists(Path.Combine(r.DeviceDir, "old.txt")));
            }
        }

        /// <summary>
        /// No host goes on the command line, so the command case has none and fails with 3.
        /// string.Format fills {0} with the device host, and cases without {0} pass through
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData("delay,abc\n", 7, "control file syntax error")]
        [InlineData("command,1,2\n", 3, "host not available")]
        [InlineData("host,{0}\ndelete,C:\\missing.txt\ndelete,C:\\present.txt\n", 4, "invalid argument, file or path")]
        [InlineData("host,{0}\nignoreerror,1\ndelete,C:\\missing.txt\ndelete,C:\\present.txt\n", 0, "done")]
        public void ErrorsEndTheRunWithTheirCode(string lines, int code, string text)
        {
            using (Rig r = new Rig(null, false))
            {
                r.DeviceFile("present.txt", 1, DateTime.Now);
                Assert.Equal(code, Run(r, "resultfile,result.txt\n" + string.Format(lines, r.Host)));
                Assert.Equal(code + "\n" + text + "\n", Result(r));
                // present.txt is left only when the run fails. The first two cases end before any
                // delete, and a failed delete of missing.txt stops the run unless ignoreerror,1
                // lets it go on.
                Assert.Equal(code != 0, File.Exists(Path.Combine(r.DeviceDir, "present.txt")));
            }
        }

        [Fact]
        public void ExitEndsWithoutResultFile()
        {
            using (Rig r = new Rig(null, false))
            {
                // The exit line ends the run with 0 before the bad delay line is read, and no
                // result file is written.
                Assert.Equal(0, Run(r, "host," + r.Host + "\nresultfile,result.txt\nexit\ndelay,abc\n"));
                Assert.False(File.Exists(Path.Combine(r.Root, "result.txt")));
            }
        }
    }
}
