/*
 * Starts receiving a remote file into the current local folder. The button checks the selections
 * and passes the paths to StartUpload. StartUpload sends the open request with Write set, so after
 * the reply state 131 creates the local file and the 7/130 loop pulls its chunks.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.IO;

namespace ZenteRex{
    public partial class FtpControl : UserControl{


        private void button_remote_transfer_Click(object sender, EventArgs e)
        {
	        string lName;
	        string rName;

	        //local does not exist
	        if (localPath.DriveDir == "")
	        {
		        MessageBox.Show("Select local directory first","INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
		        return;
	        }

	        //no rmeote file to save
	        if (remotePath.FName == "") 
	        {
		        MessageBox.Show("Select remote file","INFO", MessageBoxButtons.OK, MessageBoxIcon.Information);
		        return;
	        }

	        // the local copy is named after the remote entry: it must be a plain file name
	        if (remotePath.FName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || remotePath.FName.Trim('.').Length == 0)
	        {
		        MessageBox.Show("Invalid remote file name","ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
		        return;
	        }

	        rName = this.CreateFullName(remotePath);
	        // The local path is the selected local folder plus the remote file name.
	        lName = localPath.DriveDir + remotePath.FName;

            StartUpload(rName, lName);
        }

        private void StartUpload(string remotefile, string localfile)
        {
            // Write true tells state 131 to create the local file and fetch chunks.
            LocalTrans.Write = true;
            LocalTrans.Name = localfile;
            LocalTrans.RemoteName = remotefile;
            StateMachine = 5; //transaction 1/2: send open for write
            DataBuf.Command = (FtpBuf.FtpCmd)StateMachine;
            // Size 0 in the open frame; StartDownload sends 1 for its direction.
            DataBuf.Size = 0;
            DataBuf.ToBuf(remotefile);
            TxFrameCnt++;
            StateMachine |= 2048; //switch channel to busy
            TimeoutCounter = 0;
            RetryCnt = MAX_RETRY_CNT;

            // The panes stay locked until the end step 133 or the error step 128 unlocks them.
            SwitchControls(false);
            ComChannel.SendBytes(DataBuf.buf, DataBuf.FrameLen);
        }
    }
}
