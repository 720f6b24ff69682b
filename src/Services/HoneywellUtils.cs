using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;
using Honeywell.Aidc;

namespace ElvoNex.Services
{
    /// <summary>
    /// The built-in scanner: pages open it while they are shown, and the activity pauses it while
    /// the app is hidden. Each code read goes out as a HoneywellBarcodeReadMessage.
    /// </summary>
    public class HoneywellUtils
    {
        public static HoneywellUtils Instance { get; } = new HoneywellUtils();

        private readonly BarcodeReader _reader = BarcodeReader.Default;
        private bool _opened;

        private HoneywellUtils()
        {
            _reader.BarcodeRead += code => WeakReferenceMessenger.Default.Send(new HoneywellBarcodeReadMessage(code));
        }

        public void OpenBarcodeReader()
        {
            _opened = true;
            _reader.Open();
        }

        public void CloseBarcodeReader()
        {
            _opened = false;
            _reader.Close();
        }

        /// <summary>
        /// Releases an open reader; Resume opens it again.
        /// </summary>
        public void Pause()
        {
            if (_opened)
                _reader.Close();
        }

        public void Resume()
        {
            if (_opened)
                _reader.Open();
        }
    }
}
