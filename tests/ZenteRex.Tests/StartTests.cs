/*
 * Checks that the program window holds the FTP control as its first child with its parts set up,
 * then that closing the window disposes the control and its timer. The window is closed by leaving
 * the using block, which calls Window.Dispose.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace ZenteRex.Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowHoldsTheControlWithItsParts()
        {
            Window w = new Window();
            using (w)
            {
                // Do runs the lambda on the shared UI thread, so the child control is read on the
                // thread that owns it.
                Assert.Same(w.Ftp, w.Do(() => w.Form.Controls[0]));
                Assert.Equal("Connect", w.Get<Button>("button_connection").Text);
                Assert.Equal("/", w.Do(() => w.Get<TreeView>("treeViewLocal").Nodes[0].Text));
                Assert.Equal(3, w.Do(() => w.Get<ImageList>("imageList1").Images.Count));
                Assert.NotNull(w.Get<Button>("button_remote_transfer").BackgroundImage);
            }

            // Closing the window releases the control's timer.
            Assert.True(w.WaitFor(() => w.Do(() => w.Ftp.IsDisposed)));
            // Get still reads the field after disposal; Change on a disposed
            // System.Threading.Timer throws ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => w.Get<System.Threading.Timer>("timer2").Change(10, 10));
        }
    }
}
