/*
 * A contract to start work by name, optionally with a sleep time and char-array reading, to cancel
 * it, and to list paired devices.
 */
using System.Collections.ObjectModel;


namespace ElvoNex.Services
{
    public interface IBth
    {
        void Start(string name);
        void Start(string name, int sleepTime, bool readAsCharArray);
        void Cancel();
        ObservableCollection<string> PairedDevices();
    }
}
