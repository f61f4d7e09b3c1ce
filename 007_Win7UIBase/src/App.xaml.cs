/*
 * Starts the UI only when the stack process is present and its per-user setup has finished. It
 * then makes sure the tray program is running, turns the Bluetooth address given on the command
 * line into application state, merges the colour and localized string dictionaries, and hands over
 * to the Bootstrapper. OnStartup sets the order, and each failed check calls Shutdown and skips
 * everything after it. The address must be parsed before the Bootstrapper runs, because its shell
 * reads ApplicationInfo. String loading falls back from the exact UI culture to a related one, and
 * finally to the built-in en-US dictionary.
 */
using System;
using System.Windows;
using System.Threading;
using System.Security.AccessControl;
using Win7UI.Infrastructure;
using Microsoft.Win32;
using CommApiInterop;
using System.IO;
using System.Reflection;

namespace Win7UIBase
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // The situation flow:
        // (1): Win7UI is run with TeldetraStack.exe running already. Everything is OK.
        // (2): Win7UI is run without TeldetraStack.exe running. Which maybe because the configuration
        //      wizard is run.
        //      Treatment: OnStartup skips BootStrapper run.
        // (3): Wind7UI is run while TeldetraStack.exe is launching. Which may cause multiple instance of
        //      Win7UI.
        //      Treatment: in Bootstrapper run, check the named mutex.
        private Mutex stackMutex;
        private string mutexName;

        /// <summary>
        /// An address argument must be exactly 17 characters, e.g. "00:1A:7D:DA:71:13": six
        /// two-digit hex sections joined by five colons.
        /// </summary>
        private static readonly uint BLUETOOTH_ADDR_LENGTH = 17; // MAC address mish-mash
        private static readonly uint BLUETOOTH_ADDR_SEC_LENGTH = 6;
        private static readonly string DEFAULT_CULTURE = "en-US";

        protected override void OnStartup(StartupEventArgs e)
        {
            Logging.Info("Try to start Win7UI.");

            this.mutexName = "{A6A01373-7C76-4EBC-BDDE-4E1D4167A980}";
            // Set only when the stack's mutex doesn't exist. Shutdown doesn't leave this method,
            // so this flag is what skips the rest of startup.
            bool hasError = false;
            try
            {
                // MutexRights.Synchronize is required to prevent access denied exceptions on closing-ng
                this.stackMutex = Mutex.OpenExisting(this.mutexName, MutexRights.Synchronize);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                Logging.Info("There's no TeldetraStack.exe running, so exit Win7UI!");
                hasError = true;
                
                Application.Current.Shutdown();
            }
            catch (UnauthorizedAccessException exp)
            {
                // Access denied still means the mutex exists, so startup goes on here, as it does
                // for any other exception below.
                Logging.Warn("Unauthorized access: {0}", exp.Message);
            }
            catch (Exception exp)
            {
                Logging.Warn("Run Win7UI Error when checking Btvstack info : Bootstrapper.Run : {0}.", exp.Message);
            }

            if (!hasError)
            {
                // Setup progress is read from the current user's hive; any value other than 1, or
                // none, ends startup here.
                RegistryKey currentUser = Registry.CurrentUser;
                RegistryKey vistaAddOn = currentUser.OpenSubKey(@"SOFTWARE\Pritebex\VistaAddOn", false);
                int checkProfilesInitializedValue = vistaAddOn == null ? 0 : (int)vistaAddOn.GetValue("ProfilesInitialized", 0);
                if (checkProfilesInitializedValue != 1)
                {
                    Logging.Info("TeldetraStack hasn't finished initialization, so exit Win7UI!");
                    Application.Current.Shutdown();
                    return;
                }
                
                // The handle was needed only for the existence check, so this process lets go of
                // it before the UI runs.
                if (this.stackMutex != null)
                {
                    this.stackMutex.Close();
                    this.stackMutex = null;
                }

                base.OnStartup(e);

                // Can block for roughly twenty seconds while the tray program starts and signals
                // its event. A failure there is only logged and startup continues.
                CheckTrayInfo();

                // Must run before the Bootstrapper, since CreateShell reads the address and device
                // info that this fills in.
                if (!ProcessStartupArgs(e))
                {
                    Application.Current.Shutdown();
                    return;
                }

                LoadResource();

                // False means neither the exact culture nor a related one was merged, so the en-US
                // strings are merged instead.
                if (!LoadUICultureResource())
                {
                    Logging.Info("LoadUICultureResource Failed.");
                    LoadDefaultLiteralResource();
                }

                // BootStrapper can run after single instance check
                // and process startup args, since those things must
                // be processed before BootStrapper performs Run().
                Bootstrapper bootstrapper = new Bootstrapper();
                Logging.Info("Begin running BootStrapper.");

                bootstrapper.Run();
            }
        }

        /// <summary>
        /// Merges the shared colour dictionary from the infrastructure assembly. This happens
        /// before the string dictionaries, so it sits first in MergedDictionaries.
        /// </summary>
        protected void LoadResource()
        {
            Uri resourceLocater = new Uri("/Win7UI.Infrastructure;component/Resources/Styles/ColorResource.xaml", UriKind.Relative);
            object resourceObject = LoadComponent(resourceLocater);
            this.Resources.MergedDictionaries.Add(resourceObject as ResourceDictionary);
        }

        /// <summary>
        /// Loads the satellite assembly L10n/&lt;culture&gt;/Win7UI.&lt;culture&gt;.dll from beside
        /// the executing assembly, then merges its Win7UI.&lt;culture&gt;.xaml dictionary, with
        /// both steps in one try. For a culture not starting with "en", a failure triggers one
        /// fallback: any "zh" culture maps to zh-TW, and others take the first L10n folder named
        /// "&lt;language&gt;-*", so fr-CA may pick fr-FR. Returns true only when the exact or the
        /// fallback dictionary was merged.
        /// </summary>
        protected bool LoadUICultureResource()
        {
            Logging.Info("Begin Loading UI literal resource.");
            bool loadStatus = true;
            string currentCulture = System.Globalization.CultureInfo.CurrentUICulture.Name;
            string similarCulture = "";
            
            try
            {
                Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"L10n/" + currentCulture + "/Win7UI." + currentCulture + ".dll"));
                Uri resourceLocater = new Uri("/Win7UI." + currentCulture + ";component/Resources/L10N/Win7UI." + currentCulture + ".xaml", UriKind.Relative);
                this.Resources.MergedDictionaries.Add(LoadComponent(resourceLocater) as ResourceDictionary);
            }
            catch (Exception exp)
            {
                loadStatus = false;
                Logging.Info(string.Format("Load UI resource failed with error : {0}", exp.Message));

                // English cultures get no fallback here; the caller's default dictionary is en-US.
                if (!currentCulture.StartsWith("en"))
                {
                    Logging.Info("Try to load similar UI language resource");

                    try
                    {
                        if (currentCulture.StartsWith("zh"))
                        {
                            similarCulture = "zh-TW";
                        }
                        else
                        {
                            string[] lanCountry = currentCulture.Split('-');
                            if (lanCountry.Length >= 1)
                            {
                                string lan = lanCountry[0];
                                if (lan.Length > 0)
                                {
                                    // Lists L10n subfolders whose names start with the language
                                    // plus a dash; the loop keeps only the first one returned, and
                                    // none leaves similarCulture empty and the result false.
                                    string[] searchFileNames = Directory.GetDirectories(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"L10n"), lan + "-*");
                                    for (int i = 0; i < searchFileNames.Length; i++)
                                    {
                                        string path = searchFileNames[i];
                                        similarCulture = Path.GetFileName(path);
                                        break;
                                    }
                                }
                            }
                        }

                        // Try to load similer language resource if can.
                        if (similarCulture.Length > 0)
                        {
                            Logging.Info(string.Format("Try to load {0} UI resource", similarCulture));

                            // Reset before the attempt; the catch below sets it back to false if
                            // the related culture fails too.
                            loadStatus = true;
                            Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"L10n/" + similarCulture + "/Win7UI." + similarCulture + ".dll"));
                            Uri resourceLocater = new Uri("/Win7UI." + similarCulture + ";component/Resources/L10N/Win7UI." + similarCulture + ".xaml", UriKind.Relative);
                            this.Resources.MergedDictionaries.Add(LoadComponent(resourceLocater) as ResourceDictionary);
                        }
                    }
                    catch (Exception exception)
                    {
                        loadStatus = false;
                        Logging.Warn(string.Format("Failed to load {0} UI resource: {1}", similarCulture, exception.Message));
                    }
                }
            }

            Logging.Info("End Load UI literal resource.");

            return loadStatus;
        }

        /// <summary>
        /// Merges the en-US strings packaged in the infrastructure assembly, so text exists even
        /// when no satellite assembly loads.
        /// </summary>
        protected void LoadDefaultLiteralResource()
        {
            Uri resourceLocater = new Uri("/Win7UI.Infrastructure;component/Resources/L10N/Win7UI." + App.DEFAULT_CULTURE + ".xaml", UriKind.Relative);
            object resourceObject = LoadComponent(resourceLocater);
            this.Resources.MergedDictionaries.Add(resourceObject as ResourceDictionary);
            Logging.Info("Load default literal resource.");
        }

        /// <summary>
        /// Expects the first argument to be a colon-separated hex address. For example,
        /// "00:1A:7D:DA:71:13" becomes the bytes 0x00, 0x1A, 0x7D, 0xDA, 0x71, 0x13 in that order.
        /// Length and section count are checked first, and a section that isn't hex makes
        /// byte.Parse throw out of this method. Returns false for a bad argument or an unsuccessful
        /// ApplicationInfo initialization, and the caller then shuts down.
        /// </summary>
        private bool ProcessStartupArgs(StartupEventArgs e)
        {
            if (e.Args.Length < 1 || e.Args[0].Length != BLUETOOTH_ADDR_LENGTH)
            {
                Logging.Error("Invalid args.");
                return false;
            }

            string[] secs = e.Args[0].Split(':');
            if (secs.Length != BLUETOOTH_ADDR_SEC_LENGTH)
            {
                Logging.Error("Invalid args.");
                return false;
            }

            CommApi.BD_ADDR addr = default(CommApi.BD_ADDR);
            addr.addr = new byte[6];
            for (int i = 0; i < BLUETOOTH_ADDR_SEC_LENGTH; i++)
            {
                addr.addr[i] = byte.Parse(secs[i], System.Globalization.NumberStyles.AllowHexSpecifier);
            }

            ApplicationInfo.Instance.Initialize(addr);
            if (ApplicationInfo.Instance.Status != ApplicationInfo.InitializeStatus.InitializeSuccessful)
            {
                Logging.Error("ApplicationInfo initialize failed.");
                return false;
            }

            Logging.Info("ProcessStartArgs success.");
            return true;
        }

        /// <summary>
        /// Reads InstallDir from the local-machine hive. Callers append file names directly to the
        /// result, so the stored value needs a trailing separator.
        /// </summary>
        public string GetInstallPath()
        {
            string path = string.Empty;

            RegistryKey key = Registry.LocalMachine;
            RegistryKey subKey = key.OpenSubKey(@"SOFTWARE\Pritebex\VistaAddOn");
            path = subKey.GetValue("InstallDir").ToString();
            subKey.Close();

            Logging.Info("The Install path is {0}", path);

            return path;
        }

        /// <summary>
        /// Waits for the tray program to signal a named event before the UI starts. If the event
        /// can't be opened, the program is launched from the install folder and opening is retried
        /// five more times, one second apart. Once the event is open, the wait for its signal is
        /// capped at 15 seconds. Timeouts and failures are only logged, and any opened handle is
        /// closed at the end.
        /// </summary>
        public void CheckTrayInfo()
        {
            IntPtr hTrayEvent = IntPtr.Zero;
            int count = 0;
            hTrayEvent = Win32.OpenEvent(Win32.EVENT_MODIFY_STATE, 0, "C8ED66C2-9815-4682-9AE7-F217CD71F290");

            if (hTrayEvent == IntPtr.Zero)
            {
                string trayPath = GetInstallPath();
                trayPath += "ValteNor.exe";
                Logging.Info("The path of ValteNor.exe is: {0}", trayPath);
                Win32.ShellExecute(IntPtr.Zero, "open", trayPath, string.Empty, string.Empty, (int)Win32.SHOW_WINDOW.ShowNormal);
                hTrayEvent = Win32.OpenEvent(Win32.EVENT_MODIFY_STATE, 0, "C8ED66C2-9815-4682-9AE7-F217CD71F290");

                // Together with the try right after ShellExecute, at most six opens are made over
                // about five seconds.
                while (hTrayEvent == IntPtr.Zero && count < 5)
                {
                    Thread.Sleep(1000);
                    hTrayEvent = Win32.OpenEvent(Win32.EVENT_MODIFY_STATE, 0, "C8ED66C2-9815-4682-9AE7-F217CD71F290");
                    count++;
                }

                if (hTrayEvent == IntPtr.Zero)
                {
                    Logging.Info("Fail to open Tray Event");
                }
                else
                {
                    // Only WAIT_TIMEOUT, after 15000 ms without a signal, is logged; other wait
                    // results are not examined.
                    if (Win32.WAIT_TIMEOUT == Win32.WaitForSingleObject(hTrayEvent, 15000))
                    {
                        Logging.Info("Win7UI: Wait for hTrayEvent to be signal timeout!");
                    }
                }
            }
            else
            {
                if (Win32.WAIT_TIMEOUT == Win32.WaitForSingleObject(hTrayEvent, 15000))
                {
                    Logging.Info("Win7UI: Wait for hTrayEvent to be signal timeout!");
                }
                Logging.Info("ValteNor.exe has been started.");
            }

            if (hTrayEvent != IntPtr.Zero)
            {
                Win32.CloseHandle(hTrayEvent);
                hTrayEvent = IntPtr.Zero;
            }
        }
    }
}
