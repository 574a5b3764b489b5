// Stand-in for the maker's communication library Aldario.Com, which cannot be had here.
namespace Aldario.Com.Services
{
    /// <summary>
    /// Bytes received by a channel: buf holds bufLen valid bytes.
    /// </summary>
    public class CallbackResult
    {
        public byte[] buf;
        public int bufLen;

        public CallbackResult(int size)
        {
            buf = new byte[size];
            bufLen = 0;
        }
    }
}
