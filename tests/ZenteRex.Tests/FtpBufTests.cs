/*
 * Checks FtpBuf's frame layout: a 16-byte big-endian header, the payload forms that set the frame
 * length, and the texts given for result codes.
 */
using System.Linq;
using Xunit;
using ZenteRex;

namespace ZenteRex.Tests
{
    public class FtpBufTests
    {
        [Fact]
        public void HeaderIsWrittenBigEndianAndReadBack()
        {
            FtpBuf sent = new FtpBuf();
            sent.Command = FtpBuf.FtpCmd.FILE_TRANS_OPEN;
            sent.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_BUSY;
            sent.Size = 0x01020304;
            sent.Pos = 0xA0B0C0D0;
            sent.Date = 0x5A21;
            sent.Time = 0x1234;
            sent.ToBuf("C:\\a");

            Assert.Equal(21, sent.FrameLen);
            // Bytes 0 and 1 hold the frame length 21. Next come command, ReqRsp, four bytes of
            // Size, four of Pos, two of Date and two of Time, 16 bytes in all, then the path's
            // four characters and a terminating 0.
            Assert.Equal(new byte[] { 0, 21, 5, 1, 1, 2, 3, 4, 0xA0, 0xB0, 0xC0, 0xD0, 0x5A, 0x21, 0x12, 0x34, (byte)'C', (byte)':', (byte)'\\', (byte)'a', 0 },
                         sent.buf.Take(21));

            FtpBuf received = new FtpBuf();
            // BufToHdr reads the header back from the same bytes, the frame length included.
            received.BufToHdr(sent.buf);
            Assert.Equal(21, received.FrameLen);
            Assert.Equal(FtpBuf.FtpCmd.FILE_TRANS_OPEN, received.Command);
            Assert.Equal(FtpBuf.FtpReqRsp.FILE_TRANS_BUSY, received.ReqRsp);
            Assert.Equal(0x01020304u, received.Size);
            Assert.Equal(0xA0B0C0D0u, received.Pos);
            Assert.Equal(0x5A21, received.Date);
            Assert.Equal(0x1234, received.Time);
        }

        [Fact]
        public void PayloadFormsSetTheFrameLength()
        {
            FtpBuf b = new FtpBuf();
            b.ToBuf();
            Assert.Equal(16, b.FrameLen);
            b.ToBuf(new byte[] { 9, 8, 7, 6 }, 4);
            Assert.Equal(20, b.FrameLen);
            Assert.Equal(new byte[] { 0, 20 }, b.buf.Take(2));
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, b.buf.Skip(16).Take(4));
            // The ushort form rewrites only the length field, 2048 as 0x08 0x00, and leaves the
            // payload bytes in place.
            b.ToBuf((ushort)2048);
            Assert.Equal(new byte[] { 8, 0 }, b.buf.Take(2));
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, b.buf.Skip(16).Take(4));
        }

        [Fact]
        public void EveryResultHasItsText()
        {
            FtpBuf b = new FtpBuf();
            Assert.Equal("done", b.ErrorToString(0));
            Assert.Equal("file offset mismatch", b.ErrorToString(25));
            Assert.Equal("timeout, no answer from device", b.ErrorToString((int)FtpBuf.FtpReqRsp.FILE_TRANS_TIMEOUT));
            // A code with no text of its own comes back as "error" and its number.
            Assert.Equal("error 99", b.ErrorToString(99));
        }
    }
}
