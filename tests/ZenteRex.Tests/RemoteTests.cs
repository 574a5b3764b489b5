using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZenteRexDevice;

namespace ZenteRex.Tests
{
    public class RemoteTests
    {
        [Fact]
        public void ConnectListsTheDriveAndDisconnectCloses()
        {
            using (Rig r = new Rig())
            {
                r.Connect();
                Assert.True(r.Connected(), r.GroupText);
                Assert.Equal("DISCONNECT", r.W.Get<Button>("button_connection").Text);
                Assert.Equal("C:\\", r.W.Do(() => r.W.Get<TreeView>("treeViewRemote").Nodes[0].Text));

                r.W.Click("button_connection");
                // Disconnecting clears ComChannel and gives the button back its CONNECT text, with
                // no message.
                Assert.True(r.W.WaitFor(() => r.W.Get<object>("ComChannel") == null));
                Assert.Equal("CONNECT", r.W.Get<Button>("button_connection").Text);
                Assert.Empty(r.W.Messages);
            }
        }

        [Fact]
        public void PasswordIsSentAndAWrongOneRefused()
        {
            // The device is built with password 4711, and Connect puts the password into the text
            // box before the click.
            using (Rig r = new Rig(dir => new Device(0, dir, "4711")))
            {
                r.Connect("4711");
                Assert.True(r.Connected(), r.GroupText);
                r.W.Click("button_connection");
                Assert.True(r.W.WaitFor(() => r.W.Get<object>("ComChannel") == null));

                // The wrong password reaches the device and comes back as the refused-parameter
                // error.
                r.Connect("4712");
                Assert.True(r.W.WaitFor(() => r.W.Messages.Count > 0));
                Assert.Equal("ERROR: remote : parameter refused", r.W.Messages[0]);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ListingShowsSizesDatesCountAndAccessInBothRecordForms(bool multiRecords)
        {
            using (Rig r = new Rig())
            {
                // MultiRecords is set before the listing, so each case lists in its own record
                // form and must show the same result.
                r.Device.MultiRecords = multiRecords;
                r.DeviceFile("a.txt", 100, new DateTime(2021, 3, 4, 5, 6, 8));
                r.DeviceFile("b.bin", 3000, new DateTime(2022, 1, 2, 3, 4, 6));
                r.Browse();

                Assert.Equal(new[] { "a.txt", "b.bin" }, r.RemoteNames());
                Assert.Equal("3000 B", r.W.Do(() => r.Remote("b.bin").SubItems[1].Text));
                // The date column uses DateTime.ToString, so the expected text follows the current
                // culture.
                Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 8).ToString(), r.W.Do(() => r.Remote("a.txt").SubItems[2].Text));
                // The total is 100 + 3000 = 3100 over two files. It is shown in bytes because no
                // unit is chosen.
                Assert.Equal("Files: 2\nBytes: 3100 B", r.W.Get<Label>("label_remote_files").Text);
                r.SelectRemote("a.txt");
                // Selecting a file shows its access value and its full path on the device.
                Assert.Equal("Access:1", r.W.Get<Label>("LabelRemoteAccess").Text);
                Assert.Equal("C:\\a.txt", r.W.Get<Label>("label_remote").Text);
            }
        }

        [Fact]
        public void MaskWithEnterAndRefreshInKiB()
        {
            using (Rig r = new Rig())
            {
                r.DeviceFile("a.txt", 100, DateTime.Now);
                r.DeviceFile("b.bin", 3000, DateTime.Now);
                r.Browse();

                r.W.Do(() =>
                {
                    r.W.Get<RadioButton>("radioButtonKiBytes").Checked = true;
                    TextBox mask = r.W.Get<TextBox>("textBoxRemoteMask");
                    mask.Text = "*.bin";
                    r.W.Call("textBoxRemoteMask_KeyPress", mask, new KeyPressEventArgs('\r'));
                });
                // The list is refilled from the device, so the test waits for State 0 and a single
                // name.
                Assert.True(r.W.WaitFor(() => r.W.State == 0 && r.RemoteNames().Length == 1));
                // 3000 bytes in KiB is 2.9297, shown as 2.93.
                Assert.Equal(2.93f.ToString("F") + " K", r.W.Do(() => r.Remote("b.bin").SubItems[1].Text));

                r.DeviceFile("c.bin", 10, DateTime.Now);
                r.W.Click("button_remote_refresh");
                // Refresh lists the device again under the same mask, so c.bin joins b.bin and
                // a.txt stays hidden.
                Assert.True(r.W.WaitFor(() => r.W.State == 0 && r.RemoteNames().Length == 2));
            }
        }

        [Fact]
        public void TransferToLocalInChunksKeepsTheTime()
        {
            using (Rig r = new Rig())
            {
                DateTime time = new DateTime(2020, 5, 6, 7, 8, 10);
                // The 5000-byte file must arrive whole and with the device file's write time.
                string remote = r.DeviceFile("big.bin", 5000, time);
                r.Browse();
                r.SelectLocal(r.LocalDir);
                r.SelectRemote("big.bin");
                r.W.Click("button_remote_transfer");

                string local = Path.Combine(r.LocalDir, "big.bin");
                // The transfer counts as done when the window is idle again and the refreshed
                // local list shows the new file.
                Assert.True(r.W.WaitFor(() => r.W.State == 0 && r.W.Do(() => r.W.Get<ListView>("listView_local").Items.Count) == 1));
                Assert.Equal(File.ReadAllBytes(remote), File.ReadAllBytes(local));
                Assert.Equal(time, File.GetLastWriteTime(local));
                Assert.Empty(r.W.Messages);
            }
        }

        [Fact]
        public void TransferToRemoteInChunksKeepsTheTime()
        {
            using (Rig r = new Rig())
            {
                DateTime time = new DateTime(2019, 12, 31, 23, 59, 58);
                string local = Path.Combine(r.LocalDir, "up.bin");
                // 4100 random bytes from a fixed seed, so a lost or reordered chunk shows as a
                // content mismatch.
                byte[] data = new byte[4100];
                new Random(1).NextBytes(data);
                File.WriteAllBytes(local, data);
                // The local write time is set before sending, so the device file must come out
                // with the same time.
                File.SetLastWriteTime(local, time);
                r.Browse();
                r.SelectLocal(r.LocalDir);
                r.PickLocal("up.bin");
                r.W.Click("button_local_transfer");

                Assert.True(r.W.WaitFor(() => r.W.State == 0 && r.RemoteNames().Length == 1));
                string remote = Path.Combine(r.DeviceDir, "up.bin");
                Assert.Equal(data, File.ReadAllBytes(remote));
                Assert.Equal(time, File.GetLastWriteTime(remote));
                Assert.Empty(r.W.Messages);
            }
        }

        [Fact]
        public void DeleteByButtonAndDelKeyAfterOk()
        {
            using (Rig r = new Rig())
            {
                r.DeviceFile("a.txt", 1, DateTime.Now);
                r.DeviceFile("b.txt", 1, DateTime.Now);
                r.DeviceFile("c.txt", 1, DateTime.Now);
                r.Browse();

                r.SelectRemote("a.txt");
                r.W.Click("button_remote_delete");
                Assert.True(r.W.WaitFor(() => r.W.State == 0 && r.RemoteNames().Length == 2));
                // The delete first asks for confirmation, and that question, with the full path,
                // is the first message. The file still goes, so the prompt is accepted.
                Assert.Equal("C:\\a.txt: Delete remote file ?", r.W.Messages[0]);

                r.SelectRemote("c.txt");
                // The Delete key in the remote list deletes the selected file the same way.
                r.W.Call("listView_remote_KeyUp", null, new KeyEventArgs(Keys.Delete));
                Assert.True(r.W.WaitFor(() => r.W.State == 0 && r.RemoteNames().Length == 1));
                Assert.Equal(new[] { "b.txt" }, Directory.GetFiles(r.DeviceDir).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void RenameByButtonAndInsKeyWithTheNewName()
        {
            using (Rig r = new Rig())
            {
                r.DeviceFile("a.txt", 1, DateTime.Now);
                r.Browse();
                // The rename dialog is answered with the new name and OK.
                r.W.Answer = f => { ((InputBox1)f).BoxText = "b.txt"; f.DialogResult = DialogResult.OK; };

                r.SelectRemote("a.txt");
                r.W.Click("button_remote_rename");
                Assert.True(r.W.WaitFor(() => r.W.State == 0 && r.RemoteNames().SequenceEqual(new[] { "b.txt" })));

                r.W.Answer = f => { ((InputBox1)f).BoxText = "c.txt"; f.DialogResult = DialogResult.OK; };
                r.SelectRemote("b.txt");
                // The Insert key renames the same way the button does.
                r.W.Call("listView_remote_KeyUp", null, new KeyEventArgs(Keys.Insert));
                Assert.True(r.W.WaitFor(() => r.W.State == 0 && r.RemoteNames().SequenceEqual(new[] { "c.txt" })));
                Assert.True(File.Exists(Path.Combine(r.DeviceDir, "c.txt")));
            }
        }

        [Fact]
        public void CommandWithDecimalAndHexValueShowsTheResult()
        {
            using (Rig r = new Rig())
            {
                r.Browse();
                r.W.Answer = f =>
                {
                    CommandBox c = (CommandBox)f;
                    // The fifth command in the list is chosen, and 0x1F is read as hex, 31. The
                    // device echoes the value back as the result.
                    c.comboBoxCommands.SelectedIndex = 4;
                    c.textBox1.Text = "0x1F";
                    c.DialogResult = DialogResult.OK;
                };
                r.W.Click("ButtonRemoteCommand");
                Assert.True(r.W.WaitFor(() => r.W.Messages.Count == 1));
                Assert.Equal("RESULT: 31", r.W.Messages[0]);

                // Only the value is set this time, and 17 is read as decimal.
                r.W.Answer = f => { ((CommandBox)f).textBox1.Text = "17"; f.DialogResult = DialogResult.OK; };
                r.W.Click("ButtonRemoteCommand");
                Assert.True(r.W.WaitFor(() => r.W.Messages.Count == 2));
                Assert.Equal("RESULT: 17", r.W.Messages[1]);

                // Ten digits and more are read unsigned: the device echoes the value it got.
                r.W.Answer = f => { ((CommandBox)f).textBox1.Text = "4000000000"; f.DialogResult = DialogResult.OK; };
                r.W.Click("ButtonRemoteCommand");
                Assert.True(r.W.WaitFor(() => r.W.Messages.Count == 3));
                // 4000000000 does not fit an int. The echoed unsigned value, shown as an int, is
                // 4000000000 - 4294967296 = -294967296.
                Assert.Equal("RESULT: " + unchecked((int)4000000000u), r.W.Messages[2]);
            }
        }

        [Fact]
        public void KeepaliveGoesOutWhileIdle()
        {
            using (Rig r = new Rig(dir => new Recording(dir)))
            {
                r.Connect();
                Assert.True(r.Connected());
                // With no user action, the count of answers with command 15 has to rise within
                // eight seconds while the window stays idle.
                Assert.True(r.W.WaitFor(() => ((Recording)r.Device).Count(15) > 0, 8000));
                Assert.Equal(0, r.W.State);
            }
        }
    }

    /// <summary>
    /// The device stand-in, noting the command of every answer; Pass may change an answer, or
    /// drop it by returning false.
    /// </summary>
    public class Recording : Device
    {
        /// <summary>
        /// Holds each answer's command number in sending order, including the answers Pass drops.
        /// </summary>
        public readonly System.Collections.Concurrent.ConcurrentQueue<int> Answers = new System.Collections.Concurrent.ConcurrentQueue<int>();
        /// <summary>
        /// Pass sees each answer before it goes out. A change reaches the wire only if Pass
        /// rebuilds the frame with ToBuf, as the tests do.
        /// </summary>
        public Func<FtpBuf, bool> Pass = answer => true;

        public Recording(string dir) : base(0, dir, "")
        {
        }

        public int Count(int command)
        {
            return Answers.Count(c => c == command);
        }

        /// <summary>
        /// The command is recorded before Pass runs, so dropped answers are counted too.
        /// </summary>
        protected override void Send(FtpBuf answer, System.Net.IPEndPoint to)
        {
            Answers.Enqueue((int)answer.Command);
            if (Pass(answer))
            {
                base.Send(answer, to);
            }
        }
    }
}
