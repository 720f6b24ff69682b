using CommunityToolkit.Mvvm.Messaging.Messages;

namespace ElvoNex.Messaging
{
    /// <summary>
    /// A code typed in by the terminal's keyboard scanner.
    /// </summary>
    public class BarCodeReadMessage(string value) : ValueChangedMessage<string>(value);

    /// <summary>
    /// A code read by the Honeywell scanner.
    /// </summary>
    public class HoneywellBarcodeReadMessage(string value) : ValueChangedMessage<string>(value);

    /// <summary>
    /// The stage a download has reached, e.g. "httpDownloaded" or "fullComplete".
    /// </summary>
    public class DownloadStateChangedMessage(string value) : ValueChangedMessage<string>(value);

    public class DownloadProgressMaximumMessage(int value) : ValueChangedMessage<int>(value);

    public class DownloadProgressMessage(int value) : ValueChangedMessage<int>(value);

    public class DownloadErrorMessage(string value) : ValueChangedMessage<string>(value);

    /// <summary>
    /// A failed goods download, handed from the download view model to its page.
    /// </summary>
    public class DownloadCommandErrorMessage(string value) : ValueChangedMessage<string>(value);

    public class UploadCompleteMessage;

    public class UploadErrorMessage(string value) : ValueChangedMessage<string>(value);

    public class SettingsUpdateMessage;

    /// <summary>
    /// An alert for the app to show.
    /// </summary>
    public class AlertMessage
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string Cancel { get; set; }
    }
}
