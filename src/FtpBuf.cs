using System;

namespace ZenteRex{
    /// <summary>
    /// One protocol frame: a 16-byte big-endian header (frame length, command, request/response
    /// code, Size, Pos, Date, Time) followed by the payload, 2048 bytes at most.
    /// </summary>
    public class FtpBuf {

        // The state numbers of FtpControl double as these command codes.
        public enum FtpCmd : byte {
            FILE_TRANS_OPEN = 5,
            FILE_TRANS_READMULTIDIR = 11,
            FILE_TRANS_EXEC_CMD = 12,
            FILE_TRANS_CAPABILITY = 13,
            FILE_TRANS_KEEPALIVE = 15,
            FILE_TRANS_DISCONNECT = 16
        }

        // Request/response codes; they are the results of an automated run as well.
        public enum FtpReqRsp : byte {
            FILE_TRANS_RESPONSE = 0,
            FILE_TRANS_BUSY = 1,
            FILE_TRANS_TIMEOUT = 2,
            FILE_TRANS_HOST = 3,
            FILE_TRANS_ERR_ARGUMENT = 4,
            FILE_TRANS_ERR_PARAMETER = 5,
            FILE_TRANS_ERR_FILE_LOCAL = 6,
            FILE_TRANS_ERR_CMDFILE_SYNTAX = 7
        }

        public const int HEADER_LEN = 16;
        public const int MAX_FRAME_LEN = 2048;

        public byte[] buf = new byte[MAX_FRAME_LEN];
        public int FrameLen;
        public FtpCmd Command;
        public FtpReqRsp ReqRsp;
        public uint Size;
        public uint Pos;
        public UInt16 Date;
        public UInt16 Time;
        public byte[] Handle = new byte[4];
        /// <summary>
        /// Frame size of the device, from its answer to the buffer size request.
        /// </summary>
        public int RemoteLen;

        /// <summary>
        /// Writes the header alone.
        /// </summary>
        public void ToBuf() {
            ToBuf((UInt16)HEADER_LEN);
        }

        /// <summary>
        /// Writes the header and the string, zero terminated, as payload.
        /// </summary>
        public void ToBuf(string s) {
            int i;
            for (i = 0; i < s.Length; i++) {
                buf[HEADER_LEN + i] = (byte)s[i];
            }
            buf[HEADER_LEN + i] = 0;
            ToBuf((UInt16)(HEADER_LEN + s.Length + 1));
        }

        /// <summary>
        /// Writes the header and len bytes of data as payload.
        /// </summary>
        public void ToBuf(byte[] data, int len) {
            Array.Copy(data, 0, buf, HEADER_LEN, len);
            ToBuf((UInt16)(HEADER_LEN + len));
        }

        /// <summary>
        /// Writes the header for a frame of frameLength bytes whose payload is already in buf.
        /// </summary>
        public void ToBuf(UInt16 frameLength) {
            FrameLen = frameLength;
            buf[0] = (byte)(frameLength >> 8);
            buf[1] = (byte)frameLength;
            buf[2] = (byte)Command;
            buf[3] = (byte)ReqRsp;
            PutUInt(4, Size);
            PutUInt(8, Pos);
            buf[12] = (byte)(Date >> 8);
            buf[13] = (byte)Date;
            buf[14] = (byte)(Time >> 8);
            buf[15] = (byte)Time;
        }

        /// <summary>
        /// Reads the header fields from a received frame; the payload stays where it is.
        /// </summary>
        public void BufToHdr(byte[] src) {
            FrameLen = (src[0] << 8) + src[1];
            Command = (FtpCmd)src[2];
            ReqRsp = (FtpReqRsp)src[3];
            Size = GetUInt(src, 4);
            Pos = GetUInt(src, 8);
            Date = (UInt16)((src[12] << 8) + src[13]);
            Time = (UInt16)((src[14] << 8) + src[15]);
        }

        /// <summary>
        /// Readable text for a request/response code or a result of an automated run.
        /// </summary>
        public string ErrorToString(int code) {
            switch (code) {
                case 0: return "done";
                case (int)FtpReqRsp.FILE_TRANS_BUSY: return "device busy";
                case (int)FtpReqRsp.FILE_TRANS_TIMEOUT: return "timeout, no answer from device";
                case (int)FtpReqRsp.FILE_TRANS_HOST: return "host not available";
                case (int)FtpReqRsp.FILE_TRANS_ERR_ARGUMENT: return "invalid argument, file or path";
                case (int)FtpReqRsp.FILE_TRANS_ERR_PARAMETER: return "parameter refused";
                case (int)FtpReqRsp.FILE_TRANS_ERR_FILE_LOCAL: return "local file error";
                case (int)FtpReqRsp.FILE_TRANS_ERR_CMDFILE_SYNTAX: return "control file syntax error";
                case 25: return "file offset mismatch";
                default: return "error " + code.ToString();
            }
        }

        private void PutUInt(int at, uint value) {
            buf[at] = (byte)(value >> 24);
            buf[at + 1] = (byte)(value >> 16);
            buf[at + 2] = (byte)(value >> 8);
            buf[at + 3] = (byte)value;
        }

        /// <summary>
        /// Reads a big-endian 32-bit value, as the header and handles carry it.
        /// </summary>
        public static uint GetUInt(byte[] src, int at) {
            return ((uint)src[at] << 24) + ((uint)src[at + 1] << 16) + ((uint)src[at + 2] << 8) + src[at + 3];
        }
    }
}
