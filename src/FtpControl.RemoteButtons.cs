/*
 * Starts the remote delete and rename requests and the remote refresh, and formats sizes for both
 * file lists. Delete and rename build their frame and send it directly: the state value doubles as
 * the command code, the 2048 bit marks the channel busy, and timer2_Tick handles timeouts and
 * retries. Once the device answers, the receiver moves to state 2, which lists the folder again.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace ZenteRex{
    public partial class FtpControl : UserControl{

        private void button_remote_delete_Click(object sender, EventArgs e)
        {
            string RemoteFilePath;

	        // An empty FName means no remote file is selected in the list.
	        if (this.remotePath.FName == "")  // not set ?
	        {
                MessageBox.Show("Select remote file","INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
		        return;
	        }

	        RemoteFilePath = this.CreateFullName(this.remotePath);

            DialogResult dr = MessageBox.Show("Delete remote file ?", RemoteFilePath, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
	        if (dr != DialogResult.OK)
	        {
		        return;
	        }

	        // The response to state 9 leads to state 2 (or to the next script line in an automated
	        // run).
	        this.StateMachine = 9; // delete
	        this.DataBuf.Command = (FtpBuf.FtpCmd)this.StateMachine;
            this.DataBuf.ToBuf(RemoteFilePath);
            this.TxFrameCnt++;

            // The 2048 bit makes timer2_Tick skip the state switch and count ticks toward the
            // timeout until the response arrives.
            this.StateMachine |= 2048; //switch channel to busy
            this.TimeoutCounter = 0;
            this.RetryCnt = MAX_RETRY_CNT;
            ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);

        }

        private void button_remote_rename_Click(object sender, EventArgs e)
        {
            string RemoteFilePath;

	        if (this.remotePath.FName == "")  // not set ?
	        {
		        MessageBox.Show("Select remote file","INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
		        return;
	        }

	        // ask user for new file name
            InputBox1 r = new InputBox1();
	        r.BoxText = this.remotePath.FName;
	        r.Text = "Enter file name";
	        r.ShowDialog();
	        if (r.DialogResult != DialogResult.OK)
	        {
		        r.Dispose();
		        return;
	        }
	        // An unchanged name sends nothing.
	        if (r.BoxText == this.remotePath.FName)
	        {
		        r.Dispose();
		        return;
	        }

	        RemoteFilePath = this.CreateFullName(this.remotePath);

	        // Payload layout: old full path, a NUL, then the new full path in the same folder,
	        // e.g. "C:\DATA\A.TXT\0C:\DATA\B.TXT".
	        RemoteFilePath += '\0';
	        RemoteFilePath += this.remotePath.DriveDir;
	        RemoteFilePath += r.BoxText;
	        r.Dispose();



	        // The response to state 10 leads to state 2, which lists the folder again.
	        this.StateMachine = 10; // rename
	        this.DataBuf.Command = (FtpBuf.FtpCmd)this.StateMachine;
	        this.DataBuf.ToBuf(RemoteFilePath);
            this.TxFrameCnt++;

            this.StateMachine |= 2048; //switch channel to busy
            this.TimeoutCounter = 0;
            this.RetryCnt = MAX_RETRY_CNT;
            ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);

        }

        private void button_remote_refresh_Click(object sender, EventArgs e)
        {
            // Ignored while a request is running; otherwise the next tick lists the folder again
            // with the current mask.
            if (0 == StateMachine)
            {
                TreeNode tn = treeViewRemote.SelectedNode;
                if (tn != null)
                {
                    this.LabelRemoteAccess.Text = "Access:" + tn.Tag.ToString();
                }
                StateMachine = 2;
            }
        }

        /// <summary>
        /// Formats with two decimals for KiB and MiB: 1536 bytes gives "1.50 K", 3145728 bytes
        /// gives "3.00 M", and in byte mode 1536 gives "1536 B".
        /// </summary>
        private string GetScaledSize(UInt64 Size)
        {
	        string s;
	        string unit;

            if (this.radioButtonMiBytes.Checked)
            {
                unit = " M";
                s = (((float)Size) / (1024.0f * 1024.0f)).ToString("F");
            }
            else
            {
                if (this.radioButtonKiBytes.Checked)
                {
                    unit = " K";
                    s = (((float)Size) / 1024.0f).ToString("F");
                }
                else
                {
                    unit = " B";
                    s = Size.ToString();
                }
            }

            return s + unit;
        }
    }
}
