// Stand-in for the remote device ("SLV"), which is not to be had here. It answers FtpControl's
// requests over UDP on 127.0.0.1 in FtpBuf frames and does the file work in one folder, which it
// shows as drive "C:". Start: ZenteRexDevice <port> <folder> [password]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ZenteRex;

namespace ZenteRexDevice
{
    public class Device
    {
        private const uint CAPABILITIES = 1 | 4; // access byte in directory records, keepalive
        private const byte ACCESS_LEVEL = 1;

        /// <summary>
        /// Directory records: several in one FILE_TRANS_READMULTIDIR frame, or one plain record a
        /// frame.
        /// </summary>
        public bool MultiRecords = true;

        private readonly string folder;
        private readonly string password;
        private readonly UdpClient udp;
        private readonly Dictionary<uint, object> handles = new Dictionary<uint, object>();
        private uint nextHandle = 1;

        private class Listing
        {
            public List<string> Names = new List<string>();
            public int Next;
        }

        private class OpenFile
        {
            public FileStream Stream;
            public bool Written;
            public UInt16 Date, Time;
        }

        public Device(int port, string folder, string password)
        {
            this.folder = folder;
            this.password = password;
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        }

        public int Port
        {
            get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; }
        }

        public static void Main(string[] args)
        {
            Device device = new Device(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : "");
            Console.WriteLine("device stand-in on 127.0.0.1:" + device.Port + ", drive C: is " + args[1]);
            device.Serve();
        }

        public void Start()
        {
            Thread t = new Thread(Serve);
            t.IsBackground = true;
            t.Start();
        }

        public void Stop()
        {
            udp.Close();
        }

        private void Serve()
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try
                {
                    data = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue; // the last answer found no listener
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (data.Length < FtpBuf.HEADER_LEN)
                {
                    continue;
                }

                FtpBuf request = new FtpBuf();
                request.BufToHdr(data);
                FtpBuf answer = new FtpBuf();
                answer.Command = request.Command;
                answer.ReqRsp = FtpBuf.FtpReqRsp.FILE_TRANS_RESPONSE;
                try
                {
                    Answer(request, data, answer);
                }
                catch (Exception)
                {
                    Refuse(answer, FtpBuf.FtpReqRsp.FILE_TRANS_ERR_ARGUMENT);
                }
                Send(answer, from);
            }
        }

        protected virtual void Send(FtpBuf answer, IPEndPoint to)
        {
            udp.Send(answer.buf, answer.FrameLen, to);
        }

        private static void Refuse(FtpBuf answer, FtpBuf.FtpReqRsp code)
        {
            answer.ReqRsp = code;
            answer.Size = answer.Pos = 0;
            answer.Date = answer.Time = 0;
            answer.ToBuf();
        }

        private void Answer(FtpBuf request, byte[] data, FtpBuf answer)
        {
            string[] text = Encoding.GetEncoding(28591).GetString(data, FtpBuf.HEADER_LEN, request.FrameLen - FtpBuf.HEADER_LEN).Split('\0');

            switch ((int)request.Command)
            {
                case 13: // capability
                    answer.Size = request.Size & CAPABILITIES;
                    break;
                case 1: // buffer size
                    answer.Size = FtpBuf.MAX_FRAME_LEN;
                    answer.Pos = Math.Min(request.Pos, FtpBuf.MAX_FRAME_LEN);
                    break;
                case 12: // exec command: key 3 is the password
                    if (password != "" && request.Size == 3 && request.Pos != (uint)FtpControl.AldarioHexOrIntStringToInt(password))
                    {
                        Refuse(answer, FtpBuf.FtpReqRsp.FILE_TRANS_ERR_PARAMETER);
                        return;
                    }
                    answer.Size = request.Pos;
                    break;
                case 2: // open directory: "" lists the drive
                    Listing listing = new Listing();
                    if (text[0] == "")
                    {
                        listing.Names.Add("C:");
                    }
                    else
                    {
                        int cut = text[0].LastIndexOf('\\');
                        listing.Names.AddRange(Directory.GetFiles(Local(text[0].Remove(cut + 1)), text[0].Substring(cut + 1)));
                        listing.Names.Sort(StringComparer.OrdinalIgnoreCase);
                    }
                    answer.ToBuf(NewHandle(listing), 4);
                    return;
                case 3: // read directory
                    ReadDirectory((Listing)handles[FtpBuf.GetUInt(data, FtpBuf.HEADER_LEN)], answer);
                    return;
                case 4: // close directory
                case 6: // close file
                    uint handle = FtpBuf.GetUInt(data, FtpBuf.HEADER_LEN);
                    OpenFile open = handles[handle] as OpenFile;
                    handles.Remove(handle);
                    if (open != null)
                    {
                        open.Stream.Close();
                        if (open.Written)
                        {
                            File.SetLastWriteTime(open.Stream.Name, FromFat(open.Date, open.Time));
                        }
                    }
                    break;
                case 5: // open file: Size 0 to be read, 1 to be written
                    OpenFile file = new OpenFile();
                    file.Written = request.Size == 1;
                    file.Stream = file.Written ? new FileStream(Local(text[0]), FileMode.Create) : new FileStream(Local(text[0]), FileMode.Open, FileAccess.Read);
                    file.Date = request.Date;
                    file.Time = request.Time;
                    if (!file.Written)
                    {
                        ToFat(File.GetLastWriteTime(file.Stream.Name), out answer.Date, out answer.Time);
                    }
                    answer.ToBuf(NewHandle(file), 4);
                    return;
                case 7: // read at Pos
                    FileStream src = ((OpenFile)handles[FtpBuf.GetUInt(data, FtpBuf.HEADER_LEN)]).Stream;
                    src.Position = request.Pos;
                    answer.Size = (uint)src.Read(answer.buf, FtpBuf.HEADER_LEN, (int)Math.Min(request.Size, FtpBuf.MAX_FRAME_LEN - FtpBuf.HEADER_LEN));
                    answer.Pos = request.Pos + answer.Size;
                    answer.ToBuf((UInt16)(FtpBuf.HEADER_LEN + answer.Size));
                    return;
                case 8: // write: handle at byte 8, offset in Date and Time
                    FileStream dst = ((OpenFile)handles[FtpBuf.GetUInt(data, 8)]).Stream;
                    dst.Position = ((uint)request.Date << 16) + request.Time;
                    dst.Write(data, FtpBuf.HEADER_LEN, (int)request.Size);
                    answer.Size = request.Size;
                    answer.Pos = (uint)dst.Position;
                    break;
                case 9: // delete
                    if (!File.Exists(Local(text[0])))
                    {
                        throw new FileNotFoundException(text[0]);
                    }
                    File.Delete(Local(text[0]));
                    break;
                case 10: // rename: old and new full path
                    File.Move(Local(text[0]), Local(text[1]));
                    break;
                case 15: // keepalive
                    answer.Size = request.Size;
                    break;
                case 16: // disconnect
                    break;
                default:
                    Refuse(answer, FtpBuf.FtpReqRsp.FILE_TRANS_ERR_PARAMETER);
                    return;
            }
            answer.ToBuf();
        }

        private void ReadDirectory(Listing listing, FtpBuf answer)
        {
            int len = FtpBuf.HEADER_LEN;
            answer.Pos = (uint)listing.Names.Count;
            if (MultiRecords)
            {
                answer.Command = FtpBuf.FtpCmd.FILE_TRANS_READMULTIDIR;
            }

            while (listing.Next < listing.Names.Count)
            {
                string full = listing.Names[listing.Next];
                bool drive = full == "C:";
                string name = drive ? full : Path.GetFileName(full);
                FileInfo info = new FileInfo(full);
                int size = drive ? 0 : (int)info.Length;
                UInt16 date = 0, time = 0;
                if (!drive)
                {
                    ToFat(info.LastWriteTime, out date, out time);
                }

                if (!MultiRecords)
                {
                    len += Put(answer.buf, len, name);
                    answer.buf[len++] = 0x1a;
                    answer.buf[len++] = ACCESS_LEVEL;
                    answer.Size = (uint)size;
                    answer.Date = date;
                    answer.Time = time;
                    listing.Next++;
                    break;
                }

                if (len + 1 + name.Length + 9 > FtpBuf.MAX_FRAME_LEN)
                {
                    break;
                }
                answer.buf[len++] = (byte)name.Length;
                len += Put(answer.buf, len, name);
                foreach (int b in new int[] { size >> 24, size >> 16, size >> 8, size, date >> 8, date, time >> 8, time, ACCESS_LEVEL })
                {
                    answer.buf[len++] = (byte)b;
                }
                listing.Next++;
            }
            answer.ToBuf((UInt16)len);
        }

        private static int Put(byte[] buf, int at, string s)
        {
            return Encoding.GetEncoding(28591).GetBytes(s, 0, s.Length, buf, at);
        }

        private byte[] NewHandle(object open)
        {
            uint handle = nextHandle++;
            handles[handle] = open;
            return new byte[] { (byte)(handle >> 24), (byte)(handle >> 16), (byte)(handle >> 8), (byte)handle };
        }

        // "C:\dir\name" to a path in the folder; other drives are refused.
        private string Local(string devicePath)
        {
            if (!devicePath.StartsWith("C:", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(devicePath);
            }
            return Path.Combine(folder, devicePath.Substring(2).TrimStart('\\').Replace('\\', '/'));
        }

        private static void ToFat(DateTime t, out UInt16 date, out UInt16 time)
        {
            date = (UInt16)(((t.Year - 1980) << 9) | (t.Month << 5) | t.Day);
            time = (UInt16)((t.Hour << 11) | (t.Minute << 5) | (t.Second / 2));
        }

        private static DateTime FromFat(UInt16 date, UInt16 time)
        {
            return new DateTime(1980 + (date >> 9), (date >> 5) & 15, date & 31, time >> 11, (time >> 5) & 63, (time & 31) * 2);
        }
    }
}
