using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Net.Sockets;

namespace ZenteRex{
    public partial class FtpControl : UserControl{
        //Interrupt receiver
		private void OnResponseReceived(Aldario.Com.Services.CallbackResult sr)
		{
			RxFrameCnt++;
			// Bit 2048 means a request is outstanding; frames arriving outside that window are
			// counted and dropped.
			if ((StateMachine & 2048)==0)  // busy bit on wait for response ?
				return;

			// frame received ?
			int srcLength = (sr.buf[0] << 8);
			// The first two bytes give the big-endian frame length, for example 0x01 0x10 means
			// 272 bytes; shorter input is dropped until it is complete.
			srcLength += sr.buf[1];
			if (sr.bufLen < srcLength)
				return;

            Response_Active = true; // dont accept timeout things while processing respond

			// build header from received bytes of frame
			RxDataBuf.BufToHdr(sr.buf);
			if (RxDataBuf.ReqRsp != FtpBuf.FtpReqRsp.FILE_TRANS_RESPONSE)
            {
                if (RxDataBuf.ReqRsp == FtpBuf.FtpReqRsp.FILE_TRANS_BUSY)
                {
                    // A busy reply restarts the retry budget, so the device gets the full number
                    // of resends again.
                    RetryCnt = MAX_RETRY_CNT; // restart
                    Response_Active = false;
                    RemoteBusyFlag = true;
                    return;
                }

                if (AutoIgnore)
                {
                    // Special ignore handling for already open files at connection
                    if (RxDataBuf.Command == FtpBuf.FtpCmd.FILE_TRANS_OPEN && AutoState == AUTO_RESULT_BUSY) 
                    {
                        // While errors are ignored, a failed open does not reach state 5 handling
                        // and the script moves on to its next line.
                        StateMachine = 136; // mark unknown, parse next line command
                        Response_Active = false;
                        return;
                    }
                    RxDataBuf.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_RESPONSE; // ignore slv error codes
                    // The device's error frame is treated as a bare 16-byte header with no
                    // payload.
                    RxDataBuf.FrameLen = FtpBuf.HEADER_LEN;
                }
                else
                {
		            if (RxDataBuf.Command == FtpBuf.FtpCmd.FILE_TRANS_CAPABILITY)
		            {
			            // not supported yet, means: no error
			            RxDataBuf.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_RESPONSE;
			            // A device that rejects the capability query is treated as having no
			            // optional features.
			            RxDataBuf.Size = 0;  // no capabilities supported by SLV
                    }
                    else
                    {
			            if (RxDataBuf.Command == FtpBuf.FtpCmd.FILE_TRANS_DISCONNECT)
			            {
				            // Client sends close, even though it may have never'was connected
				            // ignore the error of the SLV: since the term in fact done it's job...
				            RxDataBuf.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_RESPONSE;  // not supported by slv, that not error.
                        }
                        else
                        {
                            // Any other error leads to state 128, whose timer step reports it and
                            // closes local file access.
                            StateMachine = 128; // Error, terminate !
                            DataBuf.ReqRsp = RxDataBuf.ReqRsp;

                            Response_Active = false; // immediately allow processing from timer2_ticks
				            return;
			            }
		            }
                }
            }

			// successfull response respond, and yet another step for the statemachine
			DataBuf.FrameLen = RxDataBuf.FrameLen;
			// Only the header fields are copied; payload bytes are copied explicitly in the states
			// that need them.
			DataBuf.Command = RxDataBuf.Command;
			DataBuf.ReqRsp = RxDataBuf.ReqRsp;
			DataBuf.Size = RxDataBuf.Size;
			DataBuf.Pos = RxDataBuf.Pos;
			DataBuf.Date = RxDataBuf.Date;
			DataBuf.Time = RxDataBuf.Time;

			switch (StateMachine & 0xff)
			{
			    case 13:
				    // connected: capabilities of the device
				    Capabilities = DataBuf.Size & 0x7;
				    StateMachine = 1;
				    break;
			    case 1:
				    // The device's frame size limits upload chunks; it is capped at 2048 below.
				    DataBuf.RemoteLen = (int)DataBuf.Size;
				    StateMachine = 134;

                    // A script run skips the password and directory steps and goes back to the
                    // script.
                    if (AutoState == AUTO_RESULT_BUSY)
                    {
                        StateMachine = 136; // continue with the command file
                    }

				    if (DataBuf.Pos > FtpBuf.MAX_FRAME_LEN)
				    {
                        StateMachine = 128; // Error
					    DataBuf.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_ERR_PARAMETER;
                    }

				    if (FtpBuf.MAX_FRAME_LEN < DataBuf.RemoteLen)
				    {
					    // max buffer length set by server
					    DataBuf.RemoteLen = FtpBuf.MAX_FRAME_LEN;  //  filename[] local len
                    }
				    break;
			    case 2:
				    // directory opened: keep the handle, read the records
				    Array.Copy(sr.buf, FtpBuf.HEADER_LEN, DataBuf.Handle, 0, 4);
				    StateMachine = 3;
				    break;
			    case 3:
				    // The payload is copied behind DataBuf's header so that state 129 can parse
				    // directory records in place.
				    Array.Copy(sr.buf, FtpBuf.HEADER_LEN, DataBuf.buf, FtpBuf.HEADER_LEN, DataBuf.FrameLen - FtpBuf.HEADER_LEN);
				    StateMachine = 129;
				    break;
			    case 4:
				    // release of directory done
				    StateMachine = 0;
				    break;
			    case 5:	
				    // transfer file, step by step, no pipelining...
				    Array.Copy(sr.buf, FtpBuf.HEADER_LEN, DataBuf.Handle, 0, 4);
                    StateMachine = 131; // end transaction read dir/open file
				    break;

			    case 7:
				    Array.Copy(sr.buf, FtpBuf.HEADER_LEN, DataBuf.buf, FtpBuf.HEADER_LEN, DataBuf.FrameLen - FtpBuf.HEADER_LEN);
                    StateMachine = 130;   // save it at host
				    break;

			    case 6:
				    // file closed at remote
				    StateMachine = 133;
				    break;

			    case 8:
				    StateMachine = 132;  // go and read more, or close if EOF
				    break;

			    case 9:
				    StateMachine = 2;
                    if (AutoState == AUTO_RESULT_BUSY)
                    {
                        StateMachine = 136;
                    }
				    break;
			    case 10:
				    StateMachine = 2;
				    break;
			    case 134:
                    StateMachine = 2;
                    if (AutoState == AUTO_RESULT_BUSY)
                    {
                        StateMachine = 136;
                    }
				    break;
			    case 12:
                    StateMachine = 135;
                    if (AutoState == AUTO_RESULT_BUSY)
                    {
                        StateMachine = 136;
                    }
				    break;
			    case 15: // keep alive, acknowledged
                    StateMachine = 0;
				    break;
			    case 16:
				    // disconnect: stay until the channel is flushed
				    break;
			    default:
                    // invalid state machine pattern reached
                    StateMachine = 0;
				    break;
			}

			Response_Active = false; // ok from here
             // Runs the next step right away instead of waiting for the next 10 ms tick.
             timer2_Tick(null);
		}


        

    }
}
