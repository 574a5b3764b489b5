using System.Windows.Forms;
using Xunit;

namespace ZenteRex.Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowHoldsTheControlWithItsParts()
        {
            using (Window w = new Window())
            {
                Assert.Same(w.Ftp, w.Do(() => w.Form.Controls[0]));
                Assert.Equal("Connect", w.Get<Button>("button_connection").Text);
                Assert.Equal("/", w.Do(() => w.Get<TreeView>("treeViewLocal").Nodes[0].Text));
                Assert.Equal(3, w.Do(() => w.Get<ImageList>("imageList1").Images.Count));
                Assert.NotNull(w.Get<Button>("button_remote_transfer").BackgroundImage);
            }
        }
    }
}
