/*
 * Runs the transfer protocol one step per call. timer2_Tick is called on each timer period and
 * again by OnResponseReceived right after a response has moved the state on. The low byte picks
 * the step. Below 128 a step sends a request, mostly using its own number as the command code, and
 * sets the 2048 busy bit until the response or a timeout clears it. Steps 128 and up act on a
 * response: they list records, store chunks, handle errors or read the script. Connect runs 13, 1,
 * 134 and then 2, 3, 129 and 4 to list a folder. A transfer runs 5, 131, a 7/130 or 8/132 loop,
 * then 6 and 133.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace ZenteRex{
	public partial class FtpControl : UserControl{

        /// <summary>
        /// Called on a thread-pool thread every TIMER_INTERVAL ms by timer2, and with null by
        /// OnResponseReceived.
        /// </summary>
        private void timer2_Tick(object state)
        {
            // Set at the start of a step and cleared at the end; a tick arriving in between is
            // dropped, not queued.
            if (Timer_Active)
            {
                return;  // skip that message, still working here...
            }
            
            // Off the window thread the call is posted to it with BeginInvoke, so state and
            // controls are only changed there; the posted call runs through these checks again.
            if (this.InvokeRequired)
            {
                try
                {
                    this.BeginInvoke(new System.Threading.ParameterizedThreadStart(timer2_Tick), state);
                }
                catch (InvalidOperationException)
                {
                    // The window handle is gone (the control is closing): there is nothing to step.
                }
                return;
            }


            if (Response_Active)  // coming from with control: 
            {
                return; // skip: Timeout occured because Response is still coming in, must not
                        // start/nest two simultaneous threads, cant be skipped with timer_active
                        // since than, the timeout - cound would not count at all
            }

            Timer_Active = true;

            // The busy frame was flagged by the receiver, which also reset RetryCnt; the label is
            // only updated here on the window thread.
            if (this.RemoteBusyFlag)
            {
                RemoteBusyFlag = false;
                groupBox_remote.Text = "remote : busy";
            }

            // first: timeout handling:
            TimeoutCounter++;
            // Timeouts count only while a request is marked busy. Default example: TimeoutMs 200
            // gives a limit of 20, exceeded on the 21st tick, about 210 ms after sending.
            if (0 != (this.StateMachine & 2048))
            {
    	        if (this.TimeoutCounter > this.TimeoutMs / TIMER_INTERVAL)
    	        {
    		        RetryCnt--;
    		        // Attempts used up: with MAX_RETRY_CNT 3 this is the third expiry, after two
    		        // resends.
    		        if (RetryCnt == 0)   
     		        {
                        // keepalive not answered: no message required
                        //
    			        if ((StateMachine & 0xff) == 15)
    			        {
    				        this.StateMachine = 0;
    			        }
                        // Flush
                        else
                        {
                            // The disconnect step starts with RetryCnt 1, so its first expiry
                            // closes the channel, whether or not the device answered. With the
                            // channel now null, SetAutoState raises MyEvent with the saved result.
                            if ((StateMachine & 0xff) == 16)
                            {
                                ComChannel.Close();
                                ComChannel = null;
                                StateMachine = 0;
                                if (AutoState != AUTO_RESULT_INACTIVE)
                                {
                                    SetAutoState(AutoState, ""); // report the final state
                                }
                            }
                            else
                            {

                        // CommandLine mode: mark as unknown, just read next line
                        //
                                if (AutoIgnore && AutoState == AUTO_RESULT_BUSY)
                                {
                                    // With ignoreerror set, a request that never got an answer is
                                    // skipped and the script goes on.
                                    StateMachine = 136; // mark unknown, parse next line command
                                }
                                else
                                {
		                           // Otherwise the error step reports a timeout.
		                           StateMachine = 128;
		                           DataBuf.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_TIMEOUT;
                                }
                            }
    			        }
    		        }
    		        else
    		        {
                        // State 137 reuses the timeout count as a delay; it must not resend any
                        // frame.
                        if ((this.StateMachine & 0xff) == 137)  // wait timer exhausted
    			        {
                            // The delay counted up to the limit. RetryCnt was set to 3, so this
                            // branch is reached and not the one above; no frame is sent.
                            if (AutoState == AUTO_RESULT_BUSY)
                            {
    				            StateMachine = 136;  // continue reading
                            }
    			        }
                        else  // actual retry send
                        {
                            // Resends the frame still held in DataBuf.buf and restarts the count.
                            TimeoutCounter = 0;  // restart
                            ComChannel.SendBytes(DataBuf.buf, DataBuf.FrameLen);
                        }
                    }
    	        }
    	    }

            // The switch uses the full value, so a state with the 2048 bit set matches no case and
            // nothing is sent while waiting.
            switch (this.StateMachine)
            {
                case 0:
                    // automatically check the connection - if supported by device
                    if (null != ComChannel && (Capabilities & 4) > 0)
                    {
                        // Counts idle ticks; after 501 ticks (over 5000 ms) one keepalive goes
                        // out, but only when capability bit value 4 was reported.
                        LinkTimerInterval++;
                        if (LinkTimerInterval * TIMER_INTERVAL > 5000)
                        {
                            LinkTimerInterval = 0;
                            LinkTimerValue++;
                            DataBuf.Command = FtpBuf.FtpCmd.FILE_TRANS_KEEPALIVE;
                            DataBuf.Size = LinkTimerValue; // alive
                            DataBuf.ToBuf();
                            this.TxFrameCnt++;
                            // 0x80f is the busy bit plus 15; the reply to 15 returns to idle, and
                            // an unanswered keepalive returns to idle without a message.
                            this.StateMachine = 0x80f; //keepalive
                            TimeoutCounter = 0;
                            RetryCnt = MAX_RETRY_CNT;
                            ComChannel.SendBytes(DataBuf.buf, DataBuf.FrameLen);
                        }
                    }
                    break;
                case 13:
                    // connect: ask for the capabilities
                    DataBuf.Command = (FtpBuf.FtpCmd)(StateMachine);
                    // Size 7 matches the three-bit mask the receiver applies to the reply before
                    // storing Capabilities (bit 1: access info in listings, bit 4: keepalive).
                    DataBuf.Size = 7;
                    DataBuf.Pos = 0;
                    DataBuf.ToBuf();
                    this.TxFrameCnt++;

                    this.StateMachine |= 2048; //switch channel to busy
                    this.TimeoutCounter = 0;
                    this.RetryCnt = MAX_RETRY_CNT;

                    ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
                    break;

                case 1:
                    DataBuf.Command = (FtpBuf.FtpCmd)(StateMachine);
                    // Offers MAX_FRAME_LEN as frame size; the reply's Size becomes
                    // DataBuf.RemoteLen, capped at MAX_FRAME_LEN, and a reply Pos above
                    // MAX_FRAME_LEN is an error.
                    DataBuf.Size = FtpBuf.MAX_FRAME_LEN;
                    DataBuf.Pos = FtpBuf.MAX_FRAME_LEN;  // local transfer buffer
                    DataBuf.ToBuf();

                    this.label_remote.Text = "";

                    this.TxFrameCnt++;

                    this.StateMachine |= 2048; //switch channel to busy
                    this.TimeoutCounter = 0;
                    this.RetryCnt = MAX_RETRY_CNT;
                    ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
                    break;

                case 134:
                    // send the password, if any
                    if (this.textbox_password.Text.Length == 0)
                    {
                        // No password: go straight to listing the remote root.
                        StateMachine = 2;
                        break;
                    }
                    this.DataBuf.Command = FtpBuf.FtpCmd.FILE_TRANS_EXEC_CMD; // exec first command
                    this.DataBuf.Size = 3;

                    try
                    {
                        // The password text is sent as a number in Pos with Size 3, parsed like
                        // the command value (decimal, or hex with "h", "0x" or "16#"). The reply
                        // leads to state 2.
                        this.DataBuf.Pos = (uint)AldarioHexOrIntStringToInt(this.textbox_password.Text);
                    }
                    catch
                    {
                        this.DataBuf.Pos = 0;
                    }

                    this.DataBuf.ToBuf();
                    this.TxFrameCnt++;

                    this.StateMachine |= 2048; //switch channel to busy
                    this.TimeoutCounter = 0;
                    this.RetryCnt = MAX_RETRY_CNT;

                    ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
                    break;


                case 2:
                    // open the remote directory
                    DataBuf.Command = (FtpBuf.FtpCmd)(StateMachine);
                    this.listView_remote.Items.Clear();
                    RemoteByteCnt = 0;
                    this.label_remote_files.Text = "";
                    string Path;
                    Path = this.remotePath.DriveDir;
                    this.label_remote.Text = Path;

                    // With no folder chosen yet, the tree is cleared and an empty name is sent.
                    // Reply entries containing ':' are then added as drive nodes in step 129.
                    if (Path == "")   // clear treenode ?
                    {
                        this.treeViewRemote.Nodes.Clear();
                    }
                    else
                    {
                        // The request names folder plus mask, e.g. "C:\DATA\" + "*.*".
                        Path += this.textBoxRemoteMask.Text;
                        this.remotePath.FName = "";
                    }

                    DataBuf.ToBuf(Path);
                    this.TxFrameCnt++;

                    this.StateMachine |= 2048; //switch channel to busy
                    this.TimeoutCounter = 0;
                    this.RetryCnt = MAX_RETRY_CNT;

                    ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
                    break;
                case 3:
                    // getnext dir: read remote records, append them to the list box
                    this.DataBuf.Command = (FtpBuf.FtpCmd)this.StateMachine;
                    this.DataBuf.Size = FtpBuf.MAX_FRAME_LEN;
                    // Sends the 4-byte handle that the receiver stored from the open reply in
                    // state 2.
                    this.DataBuf.ToBuf(this.DataBuf.Handle, 4);

                    this.TxFrameCnt++;

                    this.StateMachine |= 2048; //switch channel to busy
                    this.TimeoutCounter = 0;
                    this.RetryCnt = MAX_RETRY_CNT;

                    this.ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
                    break;

                case 129:
                    // new remote records pending to be listed here: append to listbox
	                if (this.DataBuf.FrameLen > FtpBuf.HEADER_LEN)
	                {
		                int Cnt = FtpBuf.HEADER_LEN;
		                int FrameLen = this.DataBuf.FrameLen - FtpBuf.HEADER_LEN;
		                ListViewItem lvi;
		                string s, t;
		                DateTime dt;

                        while (FrameLen > 0)
                        {
                            s = "";
                            t = "";

                            // Multi-record layout, repeated until the payload is used up: length
                            // byte, name, 4-byte size, 2-byte FAT date, 2-byte FAT time (most
                            // significant byte first each), plus an access byte if capability bit
                            // 1 is set. A 5-character name takes 1 + 5 + 8 = 14 bytes, or 15 with
                            // access info.
                            if (this.DataBuf.Command == FtpBuf.FtpCmd.FILE_TRANS_READMULTIDIR)
                            {
				                int NameLen = this.DataBuf.buf[Cnt++];  // item.length
                                FrameLen--;
                                while (NameLen > 0)
			                    {
                                    s = s + (char)this.DataBuf.buf[Cnt];
                                    Cnt++;
                                    FrameLen--;
				                    NameLen--;
                                }

                                this.DataBuf.Size = (uint)(this.DataBuf.buf[Cnt++] << 24);
                                this.DataBuf.Size += (uint)(this.DataBuf.buf[Cnt++] << 16);
                                this.DataBuf.Size += (uint)(this.DataBuf.buf[Cnt++] << 8);
                                this.DataBuf.Size += this.DataBuf.buf[Cnt++];
                                this.DataBuf.Date = (UInt16)(this.DataBuf.buf[Cnt++] << 8);
                                this.DataBuf.Date += this.DataBuf.buf[Cnt++];
                                this.DataBuf.Time = (UInt16)(this.DataBuf.buf[Cnt++] << 8);
                                this.DataBuf.Time += this.DataBuf.buf[Cnt++];
                                FrameLen -= 8;

                                if ((this.Capabilities & 0x1) > 0)  // Access info supported
                                {
					                // added access info
					                t = this.DataBuf.buf[Cnt++].ToString();
					                FrameLen--;
                                }

                            }
                            else
                            {
                                // A single-record frame is one name. With capability bit 1 set and
                                // 0x1A as the second-to-last byte, the last byte is the access
                                // level and both bytes are removed from the name.
                                if ((this.Capabilities & 0x1) > 0 && this.DataBuf.buf[Cnt + FrameLen - 2] == 0x1a)  // Access info supported
                                {
                                    // added access info
                                    t = this.DataBuf.buf[Cnt + FrameLen - 1].ToString();
                                    FrameLen -= 2;
                                }

                                while (FrameLen > 0)
                                {
                                    s = s + (char)this.DataBuf.buf[Cnt];
                                    Cnt++;
                                    FrameLen--;
                                }
                            }

			                // windows cant show a zero termination in the string,
			                // so we cut that one away !
			                //
			                if (s.EndsWith("\0"))
			                {
				                s = s.Substring(0, s.Length - 1);
			                }

			                // Drive's need additional branch in treeview window
			                if (s.EndsWith(":"))
			                {
				                s = s + "\\";
			                }

			                // either additional branch to driveroot/folder, or file made up list entry
			                //
			                if (s.Contains(":"))  // that is supposed to be a folder path
			                {
 				                // A drive or folder path, e.g. "C:\", becomes a root node whose
 				                // Tag holds the access text; AddDriveNode adds a placeholder child
 				                // so that the node can be expanded.
 				                AddDriveNode(this.treeViewRemote, s, t);
			                }
			                else
			                {
		                        // end of control name: add item to the list box display
		                        lvi = this.listView_remote.Items.Add(s);
                                lvi.SubItems.Add(GetScaledSize(this.DataBuf.Size));

                                // Same FAT decoding as FromFatDT: starting from year 1 plus 1979,
                                // a year field n gives 1980 + n, and month and day are 1-based.
                                dt = new System.DateTime();
                                dt = dt.AddYears(1979);  // ms dos start year
                                dt = dt.AddYears(DataBuf.Date >> 9); // high 7 bits: date
                                dt = dt.AddMonths(((DataBuf.Date >> 5) & 0x0f)-1);
                                dt = dt.AddDays((DataBuf.Date & 0x1f) - 1);
                                dt = dt.AddHours(DataBuf.Time >> 11);
                                dt = dt.AddMinutes((DataBuf.Time >> 5) & 0x3f);
                                dt = dt.AddSeconds((DataBuf.Time << 1) & 0x3f);
                                lvi.SubItems.Add(dt.ToString());
                                lvi.Tag = t;  // hidden Access info item
                                this.RemoteByteCnt += this.DataBuf.Size;
                                s = "Files: ";
                                // The device's Pos from this reply is shown as the file count; the
                                // byte total is the running RemoteByteCnt.
                                s = s + this.DataBuf.Pos;
                                s = s + "\n";
                                s = s + "Bytes: ";
                                s = s + GetScaledSize(this.RemoteByteCnt);
                                this.label_remote_files.Text = s;
                            }
                        }

                        // Asks for the next batch of records.
                        StateMachine = 3;
		                break;  // get next record
                    }

                    // An empty folder still shows zero counts.
                    if (this.label_remote_files.Text.Length == 0)
                    {
                        this.label_remote_files.Text = "Files: 0\nBytes: 0";
                    }
                    this.groupBox_remote.Text = "remote : connected"; 

                    this.SwitchControls(true);
                    // Releases the directory handle; the reply to state 4 returns to idle.
                    StateMachine = 4; // release the directory
	                this.DataBuf.Command = (FtpBuf.FtpCmd)StateMachine;
                    this.DataBuf.ToBuf(this.DataBuf.Handle, 4);

                    this.TxFrameCnt++;

                    this.StateMachine |= 2048; //switch channel to busy
                    this.TimeoutCounter = 0;
                    this.RetryCnt = MAX_RETRY_CNT;

                    ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
                    break;

                case 131: // transition 2/3: local file system
	                // 2. file not available...
	                try
	                {
                        // Group box: only active for reads
                        this.groupBox_remote.Text = "remote : file openend"; 

                        // Reached after the open reply has stored the handle. Write true: the
                        // local file is created or overwritten and the remote date and time are
                        // kept for the end of the transfer.
                        if (LocalTrans.Write)  // if write: create local file...
		                {
			                LocalTrans.Stream = new FileStream(LocalTrans.Name, FileMode.Create);
			                LocalTrans.Writer = new BinaryWriter(LocalTrans.Stream);
			                LocalTrans.Offset = 0;
			                StateMachine = 7;  // prepare write
			                LocalTrans.Date = DataBuf.Date;
			                LocalTrans.Time = DataBuf.Time;
		                }
		                else
		                {
			                // Write false: the existing local file is opened for reading and its
			                // chunks are sent from state 8.
			                LocalTrans.Stream = new FileStream(LocalTrans.Name, FileMode.Open, FileAccess.Read);
			                LocalTrans.Reader = new BinaryReader(LocalTrans.Stream);
			                LocalTrans.Offset = 0;
			                StateMachine = 8;  // prepare read
		                }
	                }
	                catch
	                {
		                // Interactive: back to idle with a message. Automated: the error step
		                // reports FILE_TRANS_ERR_FILE_LOCAL. Either way the remote file stays
		                // open.
		                this.StateMachine = 0;

                        if (this.AutoState == AUTO_RESULT_INACTIVE)
                        {
		                    MessageBox.Show("Error local file access","ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            this.StateMachine = 128;  // error
                            this.DataBuf.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_ERR_FILE_LOCAL;
                        }
		                this.SwitchControls(true);
	                }

                    break;

                case 7:
		        // transition 3/3: ready, request the next chunk of the remote file

		        // create send buffer according to remote frame size
                this.DataBuf.Command = (FtpBuf.FtpCmd)StateMachine;
                // Asks for up to MAX_FRAME_LEN bytes starting at the current local offset; the
                // reply goes to state 130.
                this.DataBuf.Size = FtpBuf.MAX_FRAME_LEN;
                this.DataBuf.Pos = LocalTrans.Offset;
                this.DataBuf.ToBuf(DataBuf.Handle, 4);

                this.TxFrameCnt++;
                this.StateMachine |= 2048; //switch channel to busy
                this.TimeoutCounter = 0;
                this.RetryCnt = MAX_RETRY_CNT;
                ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
		        break;

                case 130:
                    // store the received chunk in the local file
                    try
                    {
	                    if (this.DataBuf.FrameLen > FtpBuf.HEADER_LEN)
	                    {
		                    // Offset plus the chunk size must equal the Pos reported by the
		                    // device. Example: Offset 0 and a 500-byte chunk require Pos 500; any
		                    // other value closes the file and ends with code 25 and the offset as
		                    // description.
		                    LocalTrans.Offset += this.DataBuf.Size;
		                    if (DataBuf.Pos != LocalTrans.Offset)
		                    {
			                    LocalTrans.CloseAccess();
                                this.groupBox_remote.Text = "remote : error file ofs :" + DataBuf.Pos.ToString();
			                    StateMachine = 0;
			                    SwitchControls(true);

                                if (this.AutoState == AUTO_RESULT_INACTIVE)
                                {
		  	                        MessageBox.Show(groupBox_remote.Text,"ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    SetAutoState(25, LocalTrans.Offset.ToString());
                                }
			                    break;
		                    }

			                // Writes only the payload that follows the header.
			                LocalTrans.Writer.Write(DataBuf.buf, FtpBuf.HEADER_LEN, DataBuf.FrameLen - FtpBuf.HEADER_LEN);

			                StateMachine = 7; // go and read the next one...
			                groupBox_remote.Text = "remote : reading file ofs :" + DataBuf.Pos.ToString();
		                }
                        else
                        {
                            // A reply with no payload means end of file. The file is closed first,
                            // then its write, access and creation times are set from the FAT date
                            // and time the remote open reply gave.
                            LocalTrans.CloseAccess();
                            FileInfo f = new FileInfo(LocalTrans.Name);
                            System.DateTime dt = FromFatDT(LocalTrans.Date, LocalTrans.Time);
                            f.LastWriteTime = dt;
                            f.LastAccessTime = f.CreationTime = f.LastWriteTime;

                            // Closes the remote handle; the reply to state 6 leads to step 133.
                            StateMachine = 6; // close the file at remote
                            DataBuf.Command = (FtpBuf.FtpCmd)(StateMachine);
                            DataBuf.ToBuf(this.DataBuf.Handle, 4);

                            this.TxFrameCnt++;
                            this.StateMachine |= 2048; //switch channel to busy
                            this.TimeoutCounter = 0;
                            this.RetryCnt = MAX_RETRY_CNT;
                            ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);

                            local_refresh();
                        }
                    }
                    catch
                    {
                        this.StateMachine = 128;  // error
                        this.DataBuf.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_ERR_FILE_LOCAL;
                    }
                    break;


                case 8:
		        // transition 3/3: ready, read the local file and write it to the remote

		        // create send buffer according to remote frame size
                this.DataBuf.Command = (FtpBuf.FtpCmd)StateMachine;

		        // how many bytes can be written into the device CNT
		        try
		        {
			        // Payload per frame is min(RemoteLen, MAX_FRAME_LEN) minus HEADER_LEN, so the
			        // whole frame never exceeds the size the device gave at connect.
			        int n = this.DataBuf.RemoteLen;
			        if (n > FtpBuf.MAX_FRAME_LEN)
				        n = FtpBuf.MAX_FRAME_LEN;
			        n -= FtpBuf.HEADER_LEN;

                    // Reads directly into the buffer just behind the header; the number of bytes
                    // read becomes the chunk size.
                    this.DataBuf.Size = (uint)LocalTrans.Reader.Read(this.DataBuf.buf, FtpBuf.HEADER_LEN, n);
			
			        // Zero bytes read means end of file: the local file is closed and the remote
			        // file is closed with state 6.
			        if (this.DataBuf.Size == 0)  // nothing  left: EOF : Close, done !
			        {
                        LocalTrans.CloseAccess();


                        // -> Close File at remote = SLV
				        StateMachine = 6;
                        DataBuf.Command = (FtpBuf.FtpCmd)(StateMachine);
                        DataBuf.ToBuf(this.DataBuf.Handle, 4);

                        this.TxFrameCnt++;
                        this.StateMachine |= 2048; //switch channel to busy
                        this.TimeoutCounter = 0;
                        this.RetryCnt = MAX_RETRY_CNT;
                        ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);

				        break;
			        }
			        // The 32-bit offset travels in the Date and Time fields: Offset 70000
			        // (0x11170) gives Date 1 and Time 0x1170.
			        this.DataBuf.Date = (UInt16)(LocalTrans.Offset >> 16);  // use that one for Transfer direction info !
			        this.DataBuf.Time = (UInt16)(LocalTrans.Offset & 0xffff);
			        // The header is built with frame length Size + HEADER_LEN, then the handle is
			        // copied into bytes 8 to 11 of the frame.
			        this.DataBuf.ToBuf((UInt16)(this.DataBuf.Size + FtpBuf.HEADER_LEN));
			        Array.Copy(this.DataBuf.Handle, 0, this.DataBuf.buf, 8, 4);

			        groupBox_remote.Text = "remote : writing file ofs :" + LocalTrans.Offset.ToString();

                    this.TxFrameCnt++;

                    this.StateMachine |= 2048; //switch channel to busy
                    this.TimeoutCounter = 0;
                    this.RetryCnt = MAX_RETRY_CNT;
                    ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
		        }
		        catch
		        {
                    this.StateMachine = 128;  // error
                    this.DataBuf.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_ERR_FILE_LOCAL;
                }

		        break;

	        case 132:
		        // sequential send write responds from previous stepm to current step, pipelined
		        LocalTrans.Offset += this.DataBuf.Size;
		        if (DataBuf.Pos != LocalTrans.Offset || DataBuf.Size == 0) // error case or done
		        {
			        LocalTrans.CloseAccess();
                    this.groupBox_remote.Text = "remote : error file ofs :" + DataBuf.Pos.ToString();
			        StateMachine = 0;
			        SwitchControls(true);

                    if (this.AutoState == AUTO_RESULT_INACTIVE)
                    {
					     MessageBox.Show(groupBox_remote.Text,"ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                         SetAutoState(25, LocalTrans.Offset.ToString());
			        }
                    break;
		        }

                // Sends the next chunk.
                this.StateMachine = 8;
		        break;

            case 133:
                // done automated processing, back to next command where it could be
                //
                if (AutoState == AUTO_RESULT_BUSY)
                {
                    this.StateMachine = 136;
                    break;
                }

                // After sending a local file, the remote folder is listed again; after receiving
                // one, the local list is refreshed so the new file shows.
                if (false == LocalTrans.Write)
                {
                    this.StateMachine = 2;
                }
                else
                {
                    this.StateMachine = 0;
                    // local file list, so that the newly added file is visible...
                    local_refresh();
                }

                SwitchControls(true);
                this.groupBox_remote.Text = "remote : connected";

                break;

            case 12:
                // generic command: send key and value
                //
                this.DataBuf.Command = (FtpBuf.FtpCmd)StateMachine;
                // The generic command carries the key in Size and the value in Pos; the reply
                // leads to 135, or to the next script line in an automated run.
                this.DataBuf.Size = CommandKey;
                this.DataBuf.Pos = CommandValue;
                this.DataBuf.ToBuf();
                this.TxFrameCnt++;

                this.StateMachine |= 2048; //switch channel to busy
                this.TimeoutCounter = 0;
                this.RetryCnt = MAX_RETRY_CNT;
                this.ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
                break;


            case 135:
                // generic command response: show result
                //
                TxFrameCnt = (int)DataBuf.Size;
                if (AutoState == AUTO_RESULT_INACTIVE)
                {
                    MessageBox.Show(TxFrameCnt.ToString(), "RESULT", MessageBoxButtons.OK, MessageBoxIcon.None);
                }
                this.StateMachine = 0;

                break;

            case 128:
                // Error message: show (! autostate inactive!) and say something
                //
                string MoreInfo = "";

                // ReqRsp holds the code set by whoever entered this step: the device's error
                // reply, a timeout, a local file error or a script error.
                groupBox_remote.Text = "remote : " + DataBuf.ErrorToString((int)DataBuf.ReqRsp);
                LocalTrans.CloseAccess();
                this.StateMachine = 0;
                SwitchControls(true);
                // In an automated run the script is closed and SetAutoState writes the result.
                // With a channel still open it also switches to state 16, replacing the idle state
                // set above, so a disconnect follows.
                if (this.AutoState != AUTO_RESULT_INACTIVE)
                {
                    if (null != this.CmdStream)
                    {
                        CmdStream.Close();
                        CmdStream = null;
                    }
                    SetAutoState((int)DataBuf.ReqRsp, MoreInfo);
                }
                else
                {
                    MessageBox.Show(groupBox_remote.Text, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                break;

            case 16:
                // hangup state: disconnect and fall back into state zero
                DataBuf.Command = (FtpBuf.FtpCmd)(StateMachine);
                // The disconnect frame; replies in state 16 do not move the state, so the channel
                // is only closed by the timeout branch above, about 210 ms later at the default
                // timeout.
                DataBuf.ToBuf();

                this.StateMachine |= 2048; //switch channel to busy
                this.TimeoutCounter = 0;
                this.RetryCnt = 1; // we dont care, we wait for one single time in state 0 in order to receive the socket buffers to be flushed...
                ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
                break;
            case 136:
                // Read and Process a command line from the host's command file
                //
                string cmdline;
                // One script line per tick. At end of file the run ends as AUTO_RESULT_DONE, with
                // a disconnect first if a channel is open.
                cmdline = CmdStream.ReadLine();

                if (null == cmdline)  // EOF file, means, done
                {
                    CmdStream.Close();
                    CmdStream = null;
                    StateMachine = 0;  // done !
                    SetAutoState(AUTO_RESULT_DONE, ""); // done ok
                    break;
                }

                try
                {
                    int idx;
                    string s;

                    // Implement comment of line remainder if found
                    //
                    idx = cmdline.IndexOf(";");
                    // Everything from ';' on is dropped: "delay,100 ; wait" becomes "delay,100 ".
                    if (idx >= 0)
                    {
                        cmdline = cmdline.Remove(idx);
                    }

                    // skip empty line 
                    //
                    if (0 == cmdline.Length)
                    {
                        // The state stays 136, so the next tick reads the next line.
                        break; // repeat
                    }

                    label_remote.Text = cmdline;  // show command

                    // The keyword before the first comma is trimmed and lower-cased; the rest,
                    // trimmed, is the argument.
                    idx = cmdline.IndexOf(",");
                    if (idx >= 0)
                    {
                        s = cmdline.Substring(0, idx);
                        s = s.ToLower();
                        s = s.Trim();
                        cmdline = cmdline.Substring(idx + 1);
                    }
                    else
                    {
                        s = cmdline.Trim();
                        cmdline = "";
                    }
                    cmdline = cmdline.Trim();

                    //
                    // Commands
                    //
                    if (s == "host")  // set host - 
                    {
                        // A host set through SetHost overrides the script's own host.
                        if (RemoteNode != "")
                        {
                            cmdline = RemoteNode;
                        }
                        combobox_connection.Text = cmdline;
                        // While the run is busy, the connect handshake returns to 136 after the
                        // state 1 reply and skips the password and listing steps.
                        button_connection_Click(this, null);
                        break;
                    }

                    if (s == "exit")                        // Terminate - of control - no result file
                    {
                        CmdStream.Close(); CmdStream = null;
                        StateMachine = 0;  // done !
                        // AUTO_RESULT_INACTIVE is negative, so no result file is written and
                        // MyEvent is raised with it.
                        SetAutoState(AUTO_RESULT_INACTIVE, ""); // terminate
                        break;
                    }

                    if (s == "resultfile")                  // set result filename on termination of control only
                    {
                        this.ResultFileName = cmdline.Trim();
                        break;
                    }

                    if (s == "delay")                       // delay by spec interval of timer ticks
                    {
                        CommandValue = uint.Parse(cmdline);
                        // The delay preloads the timeout counter below zero. Example: delay 500
                        // with TimeoutMs 200 gives 20 - 50 = -30, the limit is passed after 51
                        // ticks (about 510 ms), and the timeout code then sets 136.
                        StateMachine = 137;  // wait, decrement from timeout, count up reach
                        StateMachine |= 2048;
                        TimeoutCounter = TimeoutMs / TIMER_INTERVAL - (int)CommandValue / TIMER_INTERVAL;  // restart timeout for delay
                        RetryCnt = MAX_RETRY_CNT;
                        break;
                    }

                    if (s == "timeout")                     // change Timeout value
                    {
                        // The new value, in milliseconds, applies to the next request: limit =
                        // TimeoutMs / 10 ticks.
                        TimeoutMs = int.Parse(cmdline);
                        break;
                    }
                    if (s == "ignoreerror")                     // ignore device errors
                    {
                        // Only "1" turns it on; any other value turns it off.
                        if (cmdline.Trim() == "1")
                        {
                            AutoIgnore = true;
                        }
                        else
                        {
                            AutoIgnore = false;
                        }
                        break;
                    }

                    if (null == ComChannel)  // all operations below need an open connection...
                    {
                        // Reports FILE_TRANS_HOST through the error step, which also ends the run.
                        StateMachine = 128;  // error, no valid host connect etc ...
                        DataBuf.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_HOST;
                        break;  // dont do anything further, next readline...
                    }


                    // Protocol ops
                    //
                    if (s == "command")                     // OP: send protocol command
                    {
                        // "command,3,16" sends key 3 and value 16; both must be plain decimal
                        // numbers, and a parse failure gives a syntax error. Without a second
                        // comma, key and value are both 0.
                        idx = cmdline.IndexOf(",");

                        if (idx >= 0)
                        {
                            s = cmdline.Substring(0, idx);
                            CommandKey = uint.Parse(s);
                            cmdline = cmdline.Substring(idx + 1);
                            CommandValue = uint.Parse(cmdline);  // command value
                        }
                        else
                        {
                            CommandValue = 0;
                            CommandKey = 0;
                        }
                        StateMachine = 12;
                        break;
                    }

                    // File ops
                    if (s == "download")                     // OP: remote --> local download
                    {
                        idx = cmdline.IndexOf(",");

                        if (idx >= 0)
                        {
                            s = cmdline.Substring(0, idx);
                            cmdline = cmdline.Substring(idx + 1);
                        }
                        else
                        {
                            // Without a second comma the remote name is empty and the whole
                            // argument is used as the local name.
                            s = "";
                        }

                        // Download lines list the remote file first and then the local one;
                        // StartDownload takes local then remote.
                        StartDownload(cmdline.Trim(), s.Trim()); 
                        break;
                    }

                    if (s=="upload")                     // OP: local -->remote upload
                    {
                        idx = cmdline.IndexOf(",");

                        if (idx >= 0)
                        {
                            s = cmdline.Substring(0, idx);
                            cmdline = cmdline.Substring(idx + 1);
                        }
                        else
                        {
                            s = "";
                        }

                        // The first field is passed as the remote name and the second as the local
                        // name; StartUpload then creates the local file from the remote data.
                        StartUpload(s.Trim(), cmdline.Trim());

                        break;
                    }
                    
                    if (s == "delete")                      // OP: delete remote file
                    {
                        idx = cmdline.IndexOf(",");

                        if (idx >= 0)
                        {
                            s = cmdline.Substring(0, idx);
                            cmdline = cmdline.Substring(idx + 1);
                        }
                        else
                        {
                            s = "";
                        }

                        this.StateMachine = 9;
                        this.DataBuf.Command = (FtpBuf.FtpCmd)this.StateMachine;
                        // Sends the text after the optional first field: "delete,X:\A.TXT" and
                        // "delete,x,X:\A.TXT" both send "X:\A.TXT".
                        this.DataBuf.ToBuf(cmdline.Trim() );
                        this.TxFrameCnt++;

                        this.StateMachine |= 2048; //switch channel to busy
                        this.TimeoutCounter = 0;
                        this.RetryCnt = MAX_RETRY_CNT;
                        ComChannel.SendBytes(this.DataBuf.buf, this.DataBuf.FrameLen);
                        break;
                    }

                }
                catch
                {
                    // Any parse error in a line ends the run with FILE_TRANS_ERR_CMDFILE_SYNTAX.
                    this.StateMachine = 128;
                    this.DataBuf.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_ERR_CMDFILE_SYNTAX;
		            break;
                }
                // An unknown keyword changes nothing; the state stays 136 and the next line is
                // read on the next tick.
                break;

                default:
                    break;
		        }

            // Every case ends with break, so this line always runs and frees the guard for the
            // next tick.
            Timer_Active = false;
        }

  
    }
}
