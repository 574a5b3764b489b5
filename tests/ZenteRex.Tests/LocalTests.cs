/*
 * Exercises the local side of the window, mostly without connecting. It covers the folder tree and
 * file list with mask, unit and refresh, the hosts and local path kept in the registry between
 * starts, the serial port list feeding the connection text, and the info message. Shown and
 * LocalNames read back what the window displays so it can be compared with the temp folders.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ZenteRex.Tests
{
    public class LocalTests
    {
        // A folder as the local tree joins it: "/" and its parts with backslashes.
        private static string Shown(string dir)
        {
            // Turns a path such as /tmp/z/local into /tmp\z\local: the leading slash stays, and
            // every later separator becomes a backslash.
            return "/" + dir.Substring(1).Replace('/', '\\');
        }

        private static string[] LocalNames(Window w)
        {
            return w.Do(() => w.Get<ListView>("listView_local").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
        }

        [Fact]
        public void TreeOpensFoldersAndListsFilesWithMaskAndUnit()
        {
            using (Rig r = new Rig())
            {
                Directory.CreateDirectory(Path.Combine(r.LocalDir, "sub"));
                File.WriteAllBytes(Path.Combine(r.LocalDir, "x.txt"), new byte[1500]);
                File.WriteAllBytes(Path.Combine(r.LocalDir, "y.bin"), new byte[10]);
                // The KiB unit is set before the folder is listed, so sizes show in K from the
                // start.
                r.W.Do(() => r.W.Get<RadioButton>("radioButtonKiBytes").Checked = true);
                r.SelectLocal(r.LocalDir);

                Assert.Equal(Shown(r.LocalDir) + "\\", r.W.Get<Label>("label_local").Text);
                Assert.Equal("sub", r.W.Do(() =>
                {
                    TreeNode node = r.W.Get<TreeView>("treeViewLocal").SelectedNode;
                    node.Expand();
                    return node.Nodes[0].Text;
                }));
                Assert.Equal(new[] { "x.txt", "y.bin" }, LocalNames(r.W).OrderBy(n => n));
                // 1500 bytes in KiB is 1.4648, shown with two decimals as 1.46. Formatting the
                // expected value with F gives it the current culture's decimal separator.
                Assert.Equal(1.46f.ToString("F") + " K", r.W.Do(() => r.W.Get<ListView>("listView_local").Items.Cast<ListViewItem>().First(i => i.Text == "x.txt").SubItems[1].Text));

                r.W.Do(() =>
                {
                    TextBox mask = r.W.Get<TextBox>("textBoxLocalMask");
                    mask.Text = "*.txt";
                    // The mask is applied on Enter, so the KeyPress handler is called with a
                    // carriage return.
                    r.W.Call("textBoxLocalMask_KeyPress", mask, new KeyPressEventArgs('\r'));
                });
                Assert.Equal(new[] { "x.txt" }, LocalNames(r.W));

                File.WriteAllBytes(Path.Combine(r.LocalDir, "z.txt"), new byte[1]);
                r.W.Call("button_local_refresh_Click", null, EventArgs.Empty);
                // The mask still holds on refresh: z.txt joins x.txt, and y.bin stays hidden.
                Assert.Equal(2, LocalNames(r.W).Length);

                r.PickLocal("z.txt");
                Assert.Equal(Shown(r.LocalDir) + "\\z.txt", r.W.Get<Label>("label_local").Text);
            }
        }

        [Fact]
        public void ConnectSavesHostsFirstAndLocalPathForTheNextStart()
        {
            using (Rig r = new Rig(null, false))
            {
                // Two hosts are stored before the window is made, so the new window loads them and
                // shows the first.
                RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Aldario\\ZenteRex");
                key.SetValue("Host0", "first:1");
                key.SetValue("Host1", r.Host);
                File.WriteAllBytes(Path.Combine(r.LocalDir, "x.txt"), new byte[1]);
                r.W = new Window();
                Assert.Equal("first:1", r.W.Get<ComboBox>("combobox_connection").Text);
                r.SelectLocal(r.LocalDir);
                r.Connect();
                Assert.True(r.Connected());
                key = Registry.CurrentUser.OpenSubKey("Software\\Aldario\\ZenteRex");
                // Connecting to the second host moves it to Host0 and pushes first:1 down, so the
                // host used last comes first.
                Assert.Equal(r.Host, key.GetValue("Host0"));
                Assert.Equal("first:1", key.GetValue("Host1"));

                r.W.Dispose();
                r.W = new Window();
                // A second window reads back the host order, the last host as the current text,
                // and the last local folder, already listed.
                Assert.Equal(new object[] { r.Host, "first:1" }, r.W.Do(() => r.W.Get<ComboBox>("combobox_connection").Items.Cast<object>().ToArray()));
                Assert.Equal(r.Host, r.W.Get<ComboBox>("combobox_connection").Text);
                Assert.Equal(Shown(r.LocalDir) + "\\", r.W.Get<Label>("label_local").Text);
                Assert.Equal(new[] { "x.txt" }, LocalNames(r.W));

                // Removing drops the host named in the connection text, here r.Host.
                r.W.Click("buttonRemoveHost");
                Assert.Equal(new object[] { "first:1" }, r.W.Do(() => r.W.Get<ComboBox>("combobox_connection").Items.Cast<object>().ToArray()));
            }
        }

        [Fact]
        public void ComListPutsThePortIntoTheConnectionTextAndAClosedPortIsReported()
        {
            using (Window w = new Window())
            {
                ComboBox coms = w.Get<ComboBox>("cb_coms_available");
                ComboBox connection = w.Get<ComboBox>("combobox_connection");
                w.Call("cb_coms_available_Click", coms, EventArgs.Empty);
                Assert.Equal(SerialPort.GetPortNames(), w.Do(() => coms.Items.Cast<string>().ToArray()));

                w.Do(() =>
                {
                    coms.Items.AddRange(new object[] { "COM7", "COM8" });
                    // Picking a port keeps the speed after the colon when the text already names a
                    // COM port. It falls back to 38400 when the text holds a network host.
                    connection.Text = "COM1:115200";
                    coms.SelectedItem = "COM7";
                });
                Assert.Equal("COM7:115200", w.Do(() => connection.Text));
                w.Do(() =>
                {
                    connection.Text = "somehost:8002";
                    coms.SelectedItem = "COM8";
                });
                Assert.Equal("COM8:38400", w.Do(() => connection.Text));

                // Connecting to COM8 is expected to end in the fatal channel message.
                w.Click("button_connection");
                Assert.True(w.WaitFor(() => w.Messages.Count > 0));
                Assert.Equal("FATAL ERROR: Communication channel not available", w.Messages[0]);

                // A port that is no number opens no channel either.
                w.Do(() => connection.Text = "127.0.0.1:abc");
                w.Click("button_connection");
                Assert.True(w.WaitFor(() => w.Messages.Count > 1));
                Assert.Equal("FATAL ERROR: Communication channel not available", w.Messages[1]);
            }
        }

        [Fact]
        public void InfoShowsTitleVersionAndCopyright()
        {
            using (Window w = new Window())
            {
                w.Click("buttonInfo");
                Assert.True(w.WaitFor(() => w.Messages.Count > 0));
                Assert.Equal("INFO: ZenteRex\n1.0.0.0\nCopyright (c) Aldario", w.Messages[0]);
            }
        }
    }
}
