/*
 * Turns key presses into barcode strings: display labels are collected into a buffer, and when a
 * newline key arrives the buffer is sent as a BarCodeReadMessage through the default
 * weak-reference messenger. The activity also keeps the screen on and passes pause and resume on
 * to HoneywellUtils.Instance.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;
using ElvoNex.Services;

namespace ElvoNex
{
    [Activity(Label = "Каяла Терминал", Theme = "@style/Maui.SplashTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : MauiAppCompatActivity
    {
        private DateTime _lastKeyDown = DateTime.Now; 
        private string _barCode = string.Empty;

        public override bool OnKeyDown(Keycode keyCode, KeyEvent? e)
        {
            // A gap of more than 5 seconds drops the partial code, so leftover keys from an
            // earlier burst do not become the start of the next code.
            if ((DateTime.Now - _lastKeyDown).TotalSeconds > 5)
            {
                _barCode = string.Empty;    
            }
            
            _lastKeyDown = DateTime.Now;
            
            // Newline ends a code. The buffer is sent even when it is empty, then cleared. Keys
            // whose label is '\0' are not added to the buffer.
            if (e?.DisplayLabel == '\n')
            {
                WeakReferenceMessenger.Default.Send(new BarCodeReadMessage(_barCode));
                _barCode = string.Empty;
            }
            else if (e?.DisplayLabel != '\0')
            {
                _barCode += e?.DisplayLabel;
            }
            // Every key still goes to the base handler, so the focused control also receives it.
            return base.OnKeyDown(keyCode, e);
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Window?.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
        }

        protected override void OnPause()
        {
            base.OnPause();
            
            HoneywellUtils.Instance.Pause();
        }

        protected override void OnResume()
        {
            base.OnResume();

            HoneywellUtils.Instance.Resume();
        }
    }
}
