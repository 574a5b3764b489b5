// Stand-in for the maker's communication library Aldario.Com, which cannot be had here:
// a serial channel on System.IO.Ports.SerialPort that collects bytes into frames.
using System;
using System.IO.Ports;
using System.Threading;

namespace Aldario.Com
{
    public class ComSerial : IAldarioComChannel
    {
        private readonly int pollMs;
        private readonly int bufferSize;
        private readonly int dataBits;
        private SerialPort port;
        private Thread receiver;

        public CallbackFunction callbackFunction { get; set; }

        /// <param name="pollMs">read timeout; a frame that stays incomplete that long is dropped</param>
        /// <param name="bufferSize">the largest frame collected</param>
        /// <param name="dataBits">data bits per character</param>
        public ComSerial(int pollMs, int bufferSize, int dataBits)
        {
            this.pollMs = pollMs;
            this.bufferSize = bufferSize;
            this.dataBits = dataBits;
        }

        public bool Open(string name, int baud)
        {
            try
            {
                port = new SerialPort(name, baud, Parity.None, dataBits, StopBits.One);
                port.ReadTimeout = pollMs;
                port.Open();
            }
            catch (Exception)
            {
                port = null;
                return false;
            }

            receiver = new Thread(Receive);
            receiver.IsBackground = true;
            receiver.Start(port);
            return true;
        }

        public void SendBytes(byte[] buf, int len)
        {
            port.Write(buf, 0, len);
        }

        public void Close()
        {
            if (port != null)
            {
                port.Close();
                port = null;
            }
        }

        // Bytes are collected and handed on after every read; once the length in the first two
        // bytes is reached, the next frame starts from the beginning of the buffer.
        private void Receive(object state)
        {
            SerialPort own = (SerialPort)state;
            Services.CallbackResult result = new Services.CallbackResult(bufferSize);

            while (own == port)
            {
                try
                {
                    result.bufLen += own.Read(result.buf, result.bufLen, bufferSize - result.bufLen);
                }
                catch (TimeoutException)
                {
                    result.bufLen = 0; // silence: drop an incomplete frame
                    continue;
                }
                catch (Exception)
                {
                    break; // closed
                }

                if (callbackFunction != null)
                {
                    callbackFunction(result);
                }

                int frameLen = (result.buf[0] << 8) + result.buf[1];
                if (result.bufLen >= 2 && (result.bufLen >= frameLen || result.bufLen == bufferSize))
                {
                    result = new Services.CallbackResult(bufferSize);
                }
            }
        }
    }
}
