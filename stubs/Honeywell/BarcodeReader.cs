// Stand-in for the terminal's built-in Honeywell scanner (a device; no SDK for it is served here).
// It has only what HoneywellUtils calls, plus Trigger, which a run presses with the code to read.
namespace Honeywell.Aidc;

public sealed class BarcodeReader
{
    /// <summary>The terminal's one reader.</summary>
    public static BarcodeReader Default { get; } = new();

    public bool IsOpen { get; private set; }

    public event Action<string>? BarcodeRead;

    public void Open() => IsOpen = true;

    public void Close() => IsOpen = false;

    /// <summary>Presses the trigger over a code; a closed reader reads nothing.</summary>
    public bool Trigger(string code)
    {
        if (!IsOpen)
            return false;
        BarcodeRead?.Invoke(code);
        return true;
    }
}
