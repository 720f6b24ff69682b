namespace ElvoNex.Views;

/// <summary>
/// Texts and a flash button laid over the camera. Its callers make it its own BindingContext.
/// </summary>
public partial class ScannerOverlay : ContentView
{
    private string _topText;
    private string _bottomText;
    private bool _showFlashButton;

    public ScannerOverlay()
    {
        InitializeComponent();
    }

    public event EventHandler FlashButtonClicked;

    public string TopText
    {
        get => _topText;
        set { _topText = value; OnPropertyChanged(); }
    }

    public string BottomText
    {
        get => _bottomText;
        set { _bottomText = value; OnPropertyChanged(); }
    }

    public bool ShowFlashButton
    {
        get => _showFlashButton;
        set { _showFlashButton = value; OnPropertyChanged(); }
    }

    private void FlashClicked(object sender, EventArgs e)
    {
        FlashButtonClicked?.Invoke(this, EventArgs.Empty);
    }
}
