using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace ZenteRex{
    public partial class FtpControl : UserControl {

        /// <summary>
        /// Host given by SetHost; when not empty, it overrides the address on every "host" line of
        /// a script.
        /// </summary>
        private string RemoteNode = "";

        public FtpControl() {
            // Init
            //
            InitializeComponent();
            CmdWin = new CommandBox();
            StateMachine = 0;
            ComChannel = null;
            DataBuf = new FtpBuf();
            RxDataBuf = new FtpBuf();
            LocalTrans = new TransCtrl();
            Timer_Active = false;
            Response_Active = false;
            // Called before ResultFileName is set to "", but the negative state never reaches the
            // file-writing branch.
            SetAutoState(AUTO_RESULT_INACTIVE, ""); // not active
            AutoIgnore = false;
            TimeoutMs = 200;
            this.ResultFileName = "";

            localPath.DriveDir = "";
            localPath.FName = "";
            remotePath.DriveDir = "";
            remotePath.FName = "";

            // Runs on a thread-pool thread; timer2_Tick marshals itself onto the UI thread.
            timer2 = new System.Threading.Timer(new System.Threading.TimerCallback(timer2_Tick), null, TimeSpan.FromMilliseconds(TIMER_INTERVAL), TimeSpan.FromMilliseconds(TIMER_INTERVAL));

            // populate local vars
            //
            BuildDriveList();


            // Read from Registry (localpath, remote)
            //
            ReadRegistry();

            // Lifetime management
            //
            this.Disposed += FtpControl_Disposed;
        }

        private void FtpControl_Disposed(object sender, EventArgs e)
        {
            Timer_Active = true; // no tick steps a disposed control
            timer2.Dispose();

            if (null != ComChannel)  // have a connection
            {
                // A disconnect frame is only sent when no request is pending, so it cannot be
                // mixed into an ongoing exchange.
                if (0 == StateMachine)  // done last transaction, in state waiting
                {
                    DataBuf.Command = FtpBuf.FtpCmd.FILE_TRANS_DISCONNECT;
                    DataBuf.ToBuf();

                    TimeoutCounter = 0;
                    RetryCnt = 1;

                    ComChannel.SendBytes(DataBuf.buf, DataBuf.FrameLen);

                    // Blocks for one second to give the frame time to leave before the channel is
                    // closed.
                    Thread.Sleep(1000);
                }
                ComChannel.Close();
                ComChannel = null;
            }

        }

        ~FtpControl() {
            // Setting the guard makes any tick that is still queued return without work.
            Timer_Active = true; // make sure that the receiving thread is message-skipped
            timer2.Dispose();
            SetAutoState(AUTO_RESULT_CLOSE, ""); // shouldnt be neccessary, but just in case
        }

        // set Host for automated operation
        // @see: ZenteRexConsole
        public void SetHost(string nodeIp)
        {
            // Stored as well as shown, because a script "host" line would otherwise replace the
            // displayed text.
            RemoteNode = nodeIp;
            combobox_connection.Text = nodeIp;
        }

        // run a control file for automated operation
        // @see: ZenteRexConsole
        public void StartAutoMode(string CmdFile)
        {
            try
            {
                CmdStream = new StreamReader(CmdFile);
                // The next tick starts reading the script, one line per step.
                StateMachine = 136;  // autorun state
                SetAutoState(AUTO_RESULT_BUSY, ""); // busy!
            }
            catch
            {
                // A script file that cannot be opened is reported as an argument error result.
                SetAutoState((int)FtpBuf.FtpReqRsp.FILE_TRANS_ERR_ARGUMENT, "");
                CmdStream = null;
            }
        }

    }
}
