/*
 * Sends the selected local file to the current remote folder. The button builds the paths and
 * calls StartDownload. StartDownload sends the open request with Write cleared, so after the reply
 * state 131 opens the local file for reading and the 8/132 loop pushes it in chunks. The end step
 * 133 then lists the remote folder again.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.IO;

namespace ZenteRex{
    public partial class FtpControl : UserControl{

        private void button_local_transfer_Click(object sender, EventArgs e)
        {
	        string lName;
            string rName;

	        //no remote directory
	        if (remotePath.DriveDir == "")
	        {
		        MessageBox.Show("Select remote directory first","INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
		        return;
	        }

	        //no local file
	        if (localPath.FName == ""){
		        MessageBox.Show("Select local file","INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
		        return;
	        }

	        lName = this.CreateFullName(localPath);
	        // The remote name is the remote folder plus the local file name.
	        rName = remotePath.DriveDir + localPath.FName;

            // StartDownload does the complete pipelining job,
            // the transfer is based on packed-based pipelining
            //
            StartDownload(lName, rName);

        }

        private void StartDownload(string localfile, string remotefile)
        {
            // Write false tells state 131 to open the local file for reading and send chunks from
            // state 8.
            this.LocalTrans.Write = false;
            this.LocalTrans.Name = localfile;
            this.LocalTrans.RemoteName = remotefile;
            this.StateMachine = 5; // send open
            this.DataBuf.Command = (FtpBuf.FtpCmd)this.StateMachine;
            this.DataBuf.Size = 1;  // open for READ only

            // send local directorydate:
            FileInfo f = new FileInfo(LocalTrans.Name);
            // The local file's last-write time goes into the open frame as FAT date and time, year
            // counted from 1980.
            this.ToFatDT(f.LastWriteTime, ref DataBuf.Date, ref DataBuf.Time);

            this.DataBuf.ToBuf(remotefile);         
            this.TxFrameCnt++;

            this.StateMachine |= 2048; //switch channel to busy
            this.TimeoutCounter = 0;
            this.RetryCnt = MAX_RETRY_CNT;

            // The panes stay locked until step 133 or 128 unlocks them.
            SwitchControls(false);
            ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
        }

    }
}
