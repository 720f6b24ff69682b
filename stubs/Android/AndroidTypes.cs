// Stand-in for the Android platform classes that the app names (no Android workload exists here).
// Plain types with only the members the app calls; the app's package and version are read from its
// own AndroidManifest.xml, which the build copies beside the program.
using System.Xml.Linq;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Label { get; set; }
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    public class Application : Content.Context
    {
        public Application(IntPtr handle, Runtime.JniHandleOwnership transfer)
        {
            Context = this;
        }

        /// <summary>The application's context, set when the system creates the application.</summary>
        public static Content.Context Context { get; private set; } = null!;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Content.Context
    {
        public Views.Window? Window { get; } = new Views.Window();

        /// <summary>The system's calls that drive the activity's life cycle.</summary>
        public void PerformCreate(OS.Bundle? savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();

        protected virtual void OnCreate(OS.Bundle? savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        public virtual bool OnKeyDown(Views.Keycode keyCode, Views.KeyEvent? e) => false;
    }
}

namespace Android.Content
{
    public class Context
    {
        public string PackageName => PM.PackageManager.Manifest.Attribute("package")!.Value;

        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public class PackageManager
    {
        internal static XElement Manifest =>
            XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root!;

        /// <summary>
        /// The flags are ignored and an unknown package throws InvalidOperationException, while
        /// Android uses the flags to pick extra details and throws
        /// PackageManager.NameNotFoundException.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var manifest = Manifest;
            if (manifest.Attribute("package")!.Value != packageName)
                throw new InvalidOperationException($"Package {packageName} is not installed");
            XNamespace android = "http://schemas.android.com/apk/res/android";
            return new PackageInfo
            {
                VersionName = manifest.Attribute(android + "versionName")!.Value,
                VersionCode = int.Parse(manifest.Attribute(android + "versionCode")!.Value)
            };
        }
    }

    public class PackageInfo
    {
        public string? VersionName { get; set; }
        public int VersionCode { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }
}

namespace Android.Views
{
    public enum Keycode
    {
        Unknown = 0,
        Enter = 66
    }

    /// <summary>
    /// Built from a key code and a label, with no down or up action, whereas Android's KeyEvent is
    /// built from an action and a code and looks its label up in the key map.
    /// </summary>
    public class KeyEvent(Keycode keyCode, char displayLabel)
    {
        public Keycode KeyCode { get; } = keyCode;

        /// <summary>The character printed on the key.</summary>
        public char DisplayLabel { get; } = displayLabel;
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant
    {
    }
}
