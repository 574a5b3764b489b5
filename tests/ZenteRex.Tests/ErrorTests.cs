using System;
using System.IO;
using Xunit;

namespace ZenteRex.Tests
{
    /// <summary>
    /// How the control meets a silent, busy, failing or inconsistent device.
    /// </summary>
    public class ErrorTests
    {
        [Fact]
        public void NoAnswerAfterThreeSendsIsATimeout()
        {
            // Pass returns false, so every answer is recorded but never sent. The three answers
            // counted with command 13 show the request went out three times before the timeout
            // message.
            using (Rig r = new Rig(dir => new Recording(dir) { Pass = answer => false }))
            {
                r.Connect();
                Assert.True(r.W.WaitFor(() => r.W.Messages.Count > 0));
                Assert.Equal("ERROR: remote : timeout, no answer from device", r.W.Messages[0]);
                Assert.Equal(3, ((Recording)r.Device).Count(13));
            }
        }

        [Fact]
        public void BusyRepliesGetTheFullRetryBudgetAgain()
        {
            // busy counts the altered answers. The first three replies to the exec command are
            // turned busy and rebuilt with ToBuf so the change reaches the wire, and the fourth
            // goes through unchanged.
            int busy = 0;
            using (Rig r = new Rig(dir => new Recording(dir)
            {
                Pass = answer =>
                {
                    if (answer.Command == FtpBuf.FtpCmd.FILE_TRANS_EXEC_CMD && busy++ < 3)
                    {
                        answer.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_BUSY;
                        answer.ToBuf();
                    }
                    return true;
                }
            }))
            {
                r.Browse();
                r.W.Answer = f => { ((CommandBox)f).textBox1.Text = "5"; f.DialogResult = System.Windows.Forms.DialogResult.OK; };
                r.W.Click("ButtonRemoteCommand");
                Assert.True(r.W.WaitFor(() => r.W.Messages.Count > 0));
                Assert.Equal("RESULT: 5", r.W.Messages[0]);
                // Four answers in all, three busy and the last one, and the result is still shown.
                // The busy replies must each restart the retry count, since three plain retries
                // already end in a timeout.
                Assert.Equal(4, ((Recording)r.Device).Count(12));
            }
        }

        [Fact]
        public void DeviceErrorCodeIsShown()
        {
            using (Rig r = new Rig())
            {
                string gone = r.DeviceFile("gone.txt", 1, DateTime.Now);
                r.Browse();
                // Deleting the file after the listing makes the device fail the delete request.
                // Message 0 is the delete confirmation, so the error is the second message.
                File.Delete(gone);
                r.SelectRemote("gone.txt");
                r.W.Click("button_remote_delete");
                Assert.True(r.W.WaitFor(() => r.W.Messages.Count == 2));
                Assert.Equal("ERROR: remote : invalid argument, file or path", r.W.Messages[1]);
                Assert.Equal(0, r.W.State);
            }
        }

        [Fact]
        public void OffsetMismatchStopsTheTransfer()
        {
            using (Rig r = new Rig(dir => new Recording(dir)
            {
                Pass = answer =>
                {
                    // Raises Pos in every answer with command 7 and a size, then rebuilds the
                    // frame at its old length so only the header changes.
                    if ((int)answer.Command == 7 && answer.Size > 0)
                    {
                        answer.Pos++;
                        answer.ToBuf((ushort)answer.FrameLen);
                    }
                    return true;
                }
            }))
            {
                r.DeviceFile("big.bin", 5000, DateTime.Now);
                r.Browse();
                r.SelectLocal(r.LocalDir);
                r.SelectRemote("big.bin");
                r.W.Click("button_remote_transfer");
                Assert.True(r.W.WaitFor(() => r.W.Messages.Count > 0));
                Assert.Equal("ERROR: remote : error file ofs :2033", r.W.Messages[0]);
                // The local file is created, but it stays empty when the transfer stops.
                Assert.Equal(0, new FileInfo(Path.Combine(r.LocalDir, "big.bin")).Length);
            }
        }
    }
}
