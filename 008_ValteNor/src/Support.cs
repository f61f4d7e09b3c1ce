using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using CommApiInterop;
using Pritebex.Contacts;
using ValteNor.Infrastructure;
using ValteNor.Services;

namespace ValteNor
{
    public delegate void ExecuteDelegate();

    /// <summary>The Bluetooth service classes (UUID16) the phone windows ask a device for.</summary>
    public static class Service
    {
        public const int SimStore = 0x112D;
        public const int PhonebookAccess = 0x112F;
        public const int Handsfree = 0x111F;
        public const int PhoneMessaging = 0x1101;
    }

    public enum PhoneCallCategory
    {
        Missed,
        Answered,
        Called,
    }

    public class SimContactCollection : ObservableCollection<SimContact>
    {
        public SimContactCollection()
        {
        }

        public SimContactCollection(IEnumerable<SimContact> contacts) : base(contacts)
        {
        }
    }

    /// <summary>A pulled phonebook: the contacts and the call history.</summary>
    public class Phonebook
    {
        public VCardContactCollection Contacts { get; set; }
        public PhoneCallRecordCollection CallHistory { get; set; }
    }

    /// <summary>The view of a transfer the transfer window shows; Assign takes the operation's new state.</summary>
    public class FileTransferDetail : ObservableObject
    {
        public FileTransferDetail(IFileTransferOperation operation)
        {
            Assign(operation);
        }

        public string Name { get; private set; }
        public int Progress { get; private set; }
        public FileTransferOperationStatus Status { get; private set; }
        public bool IsPausable { get; private set; }

        public void Assign(IFileTransferOperation operation)
        {
            Name = operation.Name;
            Status = operation.Status;
            IsPausable = operation.IsPausable;
            Progress = operation.Size == 0 ? 0 : (int)(operation.Position * 100 / operation.Size);
            RaisePropertyChanged("Name", "Status", "IsPausable", "Progress");
        }
    }

    /// <summary>The tray icon shown while the transfer window is closed; its tip tells the progress.</summary>
    public class ShellTransferNotifyIcon : Toolkit.NotifyIcon
    {
        public ShellTransferNotifyIcon()
        {
            Icon = new BitmapImage(new Uri("pack://application:,,,/ValteNor;component/Resources/Icons/Transfer.ico"));
        }

        public void UpdateText(string name, int progress)
        {
            // The tray tip holds at most 63 characters.
            string text = string.Format("{0} ({1}%)", name, progress);
            Text = text.Length > 63 ? text.Substring(0, 60) + "..." : text;
        }
    }
}

namespace ValteNor.Misc
{
    public static class PropertyNameUtility
    {
        /// <summary>The name of the property the expression reads, e.g. () => this.PhoneNumber.</summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            MemberExpression member = property.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression does not read a property.", "property");
            return member.Member.Name;
        }
    }
}

namespace ValteNor.Utils
{
    /// <summary>
    /// Windows 8's modern UI (the start screen and full-screen apps hide the desktop tray):
    /// whether a notice has to switch to the desktop first.
    /// </summary>
    public static class M2D
    {
        [ComImport, Guid("2246EA2D-CAEA-4444-A3C4-6DE827E44313"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IAppVisibility
        {
            int GetAppVisibilityOnMonitor(IntPtr monitor, out int mode);
            int IsLauncherVisible([MarshalAs(UnmanagedType.Bool)] out bool visible);
        }

        private static readonly Guid AppVisibilityClass = new Guid("7E5FE3D9-985F-4908-91F9-EE19F9FD1514");

        public static bool IsWin8()
        {
            Version version = Environment.OSVersion.Version;
            return Environment.OSVersion.Platform == PlatformID.Win32NT && (version.Major > 6 || (version.Major == 6 && version.Minor >= 2));
        }

        /// <summary>A handle to the shell's app-visibility object, or zero where there is none.</summary>
        public static UIntPtr Initialize()
        {
            if (!IsWin8())
                return UIntPtr.Zero;
            try
            {
                object visibility = Activator.CreateInstance(Type.GetTypeFromCLSID(AppVisibilityClass));
                return (UIntPtr)(ulong)GCHandle.ToIntPtr(GCHandle.Alloc(visibility)).ToInt64();
            }
            catch (COMException)
            {
                return UIntPtr.Zero;
            }
        }

        public static void Uninitialize(UIntPtr handle)
        {
            if (handle == UIntPtr.Zero)
                return;
            GCHandle h = GCHandle.FromIntPtr((IntPtr)(long)handle.ToUInt64());
            Marshal.ReleaseComObject(h.Target);
            h.Free();
        }

        /// <summary>True while the start screen covers the desktop and its tray.</summary>
        public static bool NeedSwitch2ShellTray(UIntPtr handle)
        {
            if (handle == UIntPtr.Zero)
                return false;
            IAppVisibility visibility = (IAppVisibility)GCHandle.FromIntPtr((IntPtr)(long)handle.ToUInt64()).Target;
            bool visible;
            return visibility.IsLauncherVisible(out visible) == 0 && visible;
        }
    }
}
