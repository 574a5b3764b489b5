/*
 * Handles the connection row and the local file list. button_connection_Click toggles. With a
 * channel open it clears the remote view and starts the disconnect state. Without one it moves the
 * typed host to the top of the list, saves the list, and opens a serial channel for "COMn[:baud]"
 * or a UDP channel for any other text. It then starts state 13, whose responses lead through the
 * capability, connect and password steps to the first remote folder listing. local_refresh lists
 * the files in localPath.DriveDir that match the local mask.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace ZenteRex{
    public partial class FtpControl : UserControl{

        private void local_refresh()
        {
            string FileName;
            FileInfo f;
	        int FileCount;

	        // An unreadable folder or an invalid mask ends with the list left empty; the error is
	        // swallowed.
	        try
	        {
                this.listView_local.Items.Clear();

		        // Get selected files and scale to Selected scale factor
                DirectoryInfo d = new DirectoryInfo(localPath.DriveDir);
                FileInfo[] files = d.GetFiles(this.textBoxLocalMask.Text);
  
		        //update number of selected files, and total size
		        for (FileCount = 0; FileCount < files.Length; FileCount++)
		        {
			        f = files[FileCount];
			        FileName = f.Name;
			        int cut = FileName.LastIndexOf("\\");
                    if (cut > 0)
                    {
				        FileName = FileName.Substring(cut + 1);
                    }
			        this.listView_local.Items.Add(FileName);
                    // The size column follows the Byte/KiB/MiB choice; the list is built anew, so
                    // changing the unit only takes effect on refresh.
                    this.listView_local.Items[listView_local.Items.Count - 1].SubItems.Add(this.GetScaledSize((UInt64)f.Length));
			        this.listView_local.Items[listView_local.Items.Count - 1].SubItems.Add(f.LastWriteTime.ToString());
		        }
	        }
	        catch
	        {
	        }

        }

        private void button_local_refresh_Click(object sender, EventArgs e)
        {
            local_refresh();
        }

        private void cb_coms_available_Click(object sender, EventArgs e)
        {
            // Reads the ports on each click so newly attached devices show up.
            string[] comList = SerialPort.GetPortNames();
            this.cb_coms_available.Items.Clear();


            for (int i = 0; i < comList.Length; i++)
            {
                this.cb_coms_available.Items.Add(comList[i]);
            }
        }

        /// <summary>
        /// Puts the chosen port into the host text. A COM entry keeps its baud ("COM3:115200" with
        /// COM5 chosen becomes "COM5:115200"); any other entry, or a COM entry without a baud,
        /// becomes port plus ":38400".
        /// </summary>
        private void cb_coms_available_SelectionChangeCommitted(object sender, EventArgs e)
        {

            int i = combobox_connection.Text.IndexOf(":");
            string s, t;
            if (i > -1)
            {
                t = combobox_connection.Text.Substring(i + 1).Trim();
                s = combobox_connection.Text.Remove(i).ToUpper();
                s = s.Trim();
            }
            else
            {
                t = "";
                s = combobox_connection.Text.ToUpper();
                s = s.Trim();
            }

            i = s.IndexOf("COM");
            if (i > -1)
            {
                s = (string)this.cb_coms_available.SelectedItem;
                if (t.Length > 0)
                {
                    this.combobox_connection.Text = s + ":" + t;
                }
                else
                {
                    this.combobox_connection.Text = this.cb_coms_available.SelectedItem + ":38400";
                }
            }
            else
            {
                this.combobox_connection.Text = this.cb_coms_available.SelectedItem + ":38400";
            }
        }

        /// <summary>
        /// Also used to lock the panes during a transfer (StartUpload, StartDownload) and to unlock
        /// them in the end and error steps.
        /// </summary>
        private void SwitchControls(bool NewState)
        {
	        //swich groupboxes, if happycase to enabled or if reconnect to disabled
            this.groupBox_local.Enabled = NewState;
            this.groupBox_remote.Enabled = NewState;
            this.textBoxRemoteMask.Enabled = NewState;
            this.textBoxLocalMask.Enabled = NewState;
        }

        private void button_connection_Click(object sender, EventArgs e)
        {
	
	        // A non-null channel means connected, so the button disconnects.
	        if (null != this.ComChannel)  // connection, DISCONNECT
	        {
                // Button
		        this.button_connection.Text = "CONNECT";
		        this.groupBox_remote.Text = "remote";
                label_remote.Text = "";
                label_remote_files.Text = "";

                // list
		        this.treeViewRemote.Nodes.Clear();
		        this.listView_remote.Items.Clear();

                // lock access
                this.SwitchControls(false);

                // disconnect, but first flush any outstanding input in the com channel receiveing buffer!
                this.StateMachine = 16;

		        // The local file is closed here in case a transfer was cut off.
		        TxFrameCnt = RxFrameCnt = 0;
		        LocalTrans.CloseAccess();

                // automated operation, read more, once 
                // the disconnect is successfully safe DONE.
                //
                if (AutoState == AUTO_RESULT_BUSY)
                {
                    // In an automated run the script simply continues with its next line instead
                    // of the disconnect step.
                    this.StateMachine = 136;
                }
	        }
	        else
	        {
                combobox_connection.Text = combobox_connection.Text.Trim();
		        if (combobox_connection.Text.Length > 0)
		        {
			        // Moves an existing host to the top, or inserts a new one there, so the last
			        // used host is saved as Host0.
			        int idx = combobox_connection.Items.IndexOf(combobox_connection.Text);
			        if (idx >= 0)
			        {
				        string s = combobox_connection.Items[idx].ToString();
				        combobox_connection.Items.RemoveAt(idx);
				        combobox_connection.Items.Insert(0, s);
				        combobox_connection.Text = combobox_connection.Items[0].ToString();
			        }
			        else
			        {
				        combobox_connection.Items.Insert(0, combobox_connection.Text);
			        }
			        this.WriteRegistry();
		        }

		        // The host text such as "COM3:38400" or "name:8002" is split at the first ':' into
		        // address and port/baud.
		        string t = combobox_connection.Text.ToUpper();
		        // A text starting with "COM" selects the serial channel; everything else is treated
		        // as a UDP address.
		        if (t.StartsWith("COM"))
		        {
			        ComChannel = new Aldario.Com.ComSerial(100, 2048, 8);
			        ComChannel.callbackFunction = OnResponseReceived;

			        int idx = t.IndexOf(":");
			        if (idx > -1)
			        {
				        // A baud that is no number opens no channel.
				        PortOrBaud = int.TryParse(t.Substring(idx + 1).Trim(), out PortOrBaud) ? PortOrBaud : -1;
				        t = t.Remove(idx);
			        }
			        else
			        {
				        // Serial default when no baud is given.
				        PortOrBaud = 38400;
			        }
			        // A baud that is not a number, or a failed Open, leaves the control
			        // unconnected.
			        if (PortOrBaud < 0 || !(ComChannel.Open(t, PortOrBaud)))
			        {
                        ComChannel = null;
			        }
		        }
		        else
		        {
			        ComChannel = new Aldario.Com.ComUDP(100, 2048);
			        ComChannel.callbackFunction = OnResponseReceived;

			        int idx = t.IndexOf(":");
			        if (idx > -1)
			        {
				        PortOrBaud = int.TryParse(t.Substring(idx + 1).Trim(), out PortOrBaud) ? PortOrBaud : -1;
				        t = t.Remove(idx);
			        }
			        else
			        {
				        // UDP default port when none is given.
				        PortOrBaud = 8002;
			        }

					if (PortOrBaud < 0 || !(ComChannel.Open(t, PortOrBaud)))
			        {
                        ComChannel = null;
			        }
		        }

		        // connected ?
		        if (ComChannel != null)
		        {
                    //
                    // Initiate the connection attempt, by sending a device-request
			        this.button_connection.Text = "DISCONNECT";
                    // The next tick sends the capability request; the responses then lead through
                    // states 1 and 134 to listing the remote root in state 2.
                    StateMachine = 13; //set connection from off to connecting mode
                    this.groupBox_remote.Text = "remote : connecting"; 
			        this.SwitchControls(true);
			        this.TxFrameCnt = this.RxFrameCnt = 0;
                    // An empty remote folder makes state 2 request the drive list and clear the
                    // tree.
                    remotePath.DriveDir = "";
                    remotePath.FName = "";
			        // Capabilities are reset, so keepalive and access info stay off until the
			        // device's reply sets them.
			        Capabilities = 0;
		        }
		        else //connect failed
		        {
                    if (AutoState == AUTO_RESULT_INACTIVE)
                    {
			            MessageBox.Show("Communication channel not available", "FATAL ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
		            }
                    else
                    {
                        // In an automated run the failure becomes the final result, with the host
                        // text as its description line.
                        SetAutoState((int)FtpBuf.FtpReqRsp.FILE_TRANS_HOST, combobox_connection.Text);
                    }
		        }
	        }
        }

    }
}
