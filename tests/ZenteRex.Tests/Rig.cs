using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZenteRexDevice;

namespace ZenteRex.Tests
{
    /// <summary>
    /// A device stand-in on loopback serving a folder of its own, the program's window, and a
    /// local folder; all of it removed again, with the settings the window saved.
    /// </summary>
    public sealed class Rig : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps each Rig's folder apart from every other run.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "zenterex-" + Guid.NewGuid().ToString("N"));
        public readonly string DeviceDir;
        public readonly string LocalDir;
        public readonly Device Device;
        public Window W;

        public Rig(Func<string, Device> device = null, bool window = true)
        {
            DeviceDir = Directory.CreateDirectory(Path.Combine(Root, "device")).FullName;
            LocalDir = Directory.CreateDirectory(Path.Combine(Root, "local")).FullName;
            // A test may supply its own device, such as Recording, built on the device folder.
            // Otherwise it gets a plain Device with port 0 and no password.
            Device = device != null ? device(DeviceDir) : new Device(0, DeviceDir, "");
            Device.Start();
            // Tests that preload settings or need no window pass false and create the window
            // themselves later.
            W = window ? new Window() : null;
        }

        public string Host
        {
            // Read after Start, so it holds the port the started device reports.
            get { return "127.0.0.1:" + Device.Port; }
        }

        public string GroupText
        {
            get { return W.Do(() => W.Get<GroupBox>("groupBox_remote").Text); }
        }

        public void Connect(string password = "")
        {
            W.Do(() =>
            {
                W.Get<ComboBox>("combobox_connection").Text = Host;
                W.Get<TextBox>("textbox_password").Text = password;
            });
            W.Click("button_connection");
        }

        public bool Connected()
        {
            // Waits until the remote group reads connected and the window is idle again.
            return W.WaitFor(() => GroupText == "remote : connected" && W.State == 0);
        }

        /// <summary>
        /// Connects and lists drive C:, as a click on it does.
        /// </summary>
        public void Browse()
        {
            Connect();
            Assert.True(Connected(), GroupText);
            W.Do(() => { TreeView t = W.Get<TreeView>("treeViewRemote"); t.SelectedNode = t.Nodes[0]; });
            Assert.True(W.WaitFor(() => W.Get<Label>("label_remote_files").Text.StartsWith("Files:") && W.State == 0));
        }

        public string[] RemoteNames()
        {
            return W.Do(() => W.Get<ListView>("listView_remote").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
        }

        public ListViewItem Remote(string name)
        {
            return W.Do(() => W.Get<ListView>("listView_remote").Items.Cast<ListViewItem>().First(i => i.Text == name));
        }

        public void SelectRemote(string name)
        {
            W.Do(() => { Remote(name).Selected = true; });
        }

        /// <summary>
        /// Opens the local tree down to dir and selects it, as a user does.
        /// </summary>
        public void SelectLocal(string dir)
        {
            W.Do(() =>
            {
                TreeNode node = W.Get<TreeView>("treeViewLocal").Nodes[0];
                // The absolute path is walked one '/' part at a time from the tree's first node,
                // expanding each node before searching its children.
                foreach (string part in dir.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    node.Expand();
                    node = node.Nodes.Cast<TreeNode>().First(n => n.Text == part);
                }
                node.TreeView.SelectedNode = node;
            });
        }

        public void PickLocal(string name)
        {
            W.Do(() =>
            {
                ListView list = W.Get<ListView>("listView_local");
                list.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
                // Setting Selected raises no Click, so the click handler is called to make the
                // window take the file as chosen.
                W.Call("listView_local_Click", list, EventArgs.Empty);
            });
        }

        public string DeviceFile(string name, int size, DateTime time)
        {
            string path = Path.Combine(DeviceDir, name);
            // Byte i holds i*7 cut to a byte, so for i = 37 it is 259 - 256 = 3. The contents
            // therefore vary by offset.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
            File.SetLastWriteTime(path, time);
            return path;
        }

        public void Dispose()
        {
            if (W != null)
            {
                W.Dispose();
            }
            Device.Stop();
            Directory.Delete(Root, true);
            // false makes the delete no error when the window saved nothing.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Aldario\\ZenteRex", false);
        }
    }
}
