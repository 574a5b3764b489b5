// Stand-in for the maker's communication library Aldario.Com, which cannot be had here:
// only the members that ZenteRex calls, written from its callers.
namespace Aldario.Com
{
    /// <summary>
    /// Receives what a channel's receive thread collected, on that thread.
    /// </summary>
    public delegate void CallbackFunction(Services.CallbackResult result);

    /// <summary>
    /// A byte channel to the device: open, send, and received bytes handed to callbackFunction.
    /// </summary>
    public interface IAldarioComChannel
    {
        CallbackFunction callbackFunction { get; set; }

        /// <summary>
        /// Opens the channel (host or port name, and port number or baud); false when it cannot be
        /// opened.
        /// </summary>
        bool Open(string name, int value);

        void SendBytes(byte[] buf, int len);

        void Close();
    }
}
