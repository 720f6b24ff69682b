/*
 * Holds the app's settings as a lazy singleton. The first read of Instance loads every Parameter
 * row into a name-to-value dictionary. Each property reads and writes that dictionary under its
 * own name through CallerMemberName. A write that changes the value is stored in the database and
 * raised as a property change, and ShowDuties also broadcasts a settings update. Bools are kept as
 * the text "True" or "False".
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;
using ElvoNex.Services;

namespace ElvoNex.Models
{
    /// <summary>
    /// The app's settings, kept in the Parameter table under their property names. The values are
    /// read once, on first use; each change is written at once.
    /// </summary>
    public class ApplicationSettings : ObservableObject
    {
        private static ApplicationSettings _instance;
        public static ApplicationSettings Instance => _instance ??= new ApplicationSettings();

        private readonly Dictionary<string, string> _values;

        private ApplicationSettings()
        {
            _values = MainDataStore.Instance.GetAllParameters().ToDictionary(p => p.Name, p => p.Value);
        }

        public string WeightCodePrefix { get => Get(); set => Set(value); }

        /// <summary>
        /// A missing row reads as null, which is not "True", so this flag and ShowDuties start as
        /// false.
        /// </summary>
        public bool GoodCodeInBarCode { get => Get() == bool.TrueString; set => Set(value.ToString()); }

        public bool ShowDuties
        {
            get => Get() == bool.TrueString;
            set
            {
                // The menu shows the duties entry only while this is on.
                if (Set(value.ToString()))
                {
                    WeakReferenceMessenger.Default.Send(new SettingsUpdateMessage());
                }
            }
        }

        public string S3Url { get => Get(); set => Set(value); }

        public string S3AccessKey { get => Get(); set => Set(value); }

        public string S3SecretKey { get => Get(); set => Set(value); }

        public string S3Token { get => Get(); set => Set(value); }

        public string S3BacketName { get => Get(); set => Set(value); }

        public string S3Region { get => Get(); set => Set(value); }

        private string Get([CallerMemberName] string name = null)
        {
            return _values.TryGetValue(name, out var value) ? value : null;
        }

        private bool Set(string value, [CallerMemberName] string name = null)
        {
            // Skips the store and the notification when the value is unchanged; for example,
            // setting ShowDuties to true twice writes and messages only once.
            if (Get(name) == value)
            {
                return false;
            }

            _values[name] = value;
            MainDataStore.Instance.SetParameter(name, value);
            OnPropertyChanged(name);
            return true;
        }
    }
}
