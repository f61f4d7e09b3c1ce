/*
 * Starts the tray application in a fixed order. It checks that a named mutex exists and exits if
 * it does not. It then forwards command-line arguments over IPC and uses a named event so only one
 * instance goes on. The instance that goes on registers its IPC and app services in the
 * ServiceLocator and reads two registry flags that may switch the adapter radio off. Last, it
 * signals the named event. Registration order matters because some services look others up from
 * the ServiceLocator when they run.
 */
using System;
using System.Threading; 
using CommApiInterop;
using CommApiInterop.TelriRio;
using System.Runtime.InteropServices;
using System.Windows;
using ValteNor.Infrastructure;
using ValteNor.NotifyIcons;
using ValteNor.Services;
using ValteNor.Remoting;
using Microsoft.Win32;

namespace ValteNor
{
    public class Bootstrapper
    {
        /// <summary>
        /// Kept so Run can pass the arguments to the same CommandLineService that
        /// ConfigureCommandLineService started.
        /// </summary>
        private CommandLineService CommandLineService { get; set; }
        /// <summary>
        /// Opened only to test that the named mutex exists; Run closes it right away and never
        /// holds it.
        /// </summary>
        private Mutex stackMutex = null;

        /// <summary>
        /// Fixed kernel object names: the event name marks a running instance, and the mutex name
        /// must match one that another process creates, since Run only opens it.
        /// </summary>
        private String eventName;
        private String mutexName;
        /// <summary>
        /// Handle from CreateEvent; stays IntPtr.Zero until Run creates it, and also when creation
        /// fails.
        /// </summary>
        private IntPtr trayEvent = IntPtr.Zero;
       
        public Bootstrapper()
        {
            // Registered in the constructor so it is in place before Run and every Configure
            // method, all of which log.
            var logger = new ValteNor.Services.Logger();
            ServiceLocator.Register<ILogger>(logger);

            eventName = "C8ED66C2-9815-4682-9AE7-F217CD71F290";
            mutexName = "{A6A01373-7C76-4EBC-BDDE-4E1D4167A980}";
        }

        /// <summary>
        /// Creates and registers the UI, audio, notify-icon and adapter services; it runs only in
        /// the instance that passed the named-event check. SystemEventHandler and
        /// PriorityBasedNotifyIconManager are started with Run before being registered, while the
        /// others are only constructed and registered here.
        /// </summary>
        private void ConfigureAppServices()
        {
            Logging.Info("Register IFancyFileTransferService.");
            // Registered by type mapping rather than by a ready instance, unlike every other
            // service in this method.
            ServiceLocator.Register<IFileTransferService, FancyFileTransferService>();

            Logging.Info("Register IAudioService.");
            AudioService audioService = new AudioService();
            ServiceLocator.Register<IAudioService>(audioService);

            Logging.Info("Register PhoneFeatureViewManager.");
            PhoneFeatureViewManager viewManager = new PhoneFeatureViewManager();
            ServiceLocator.Register<PhoneFeatureViewManager>(viewManager);

            Logging.Info("Register MessageAccessViewManager.");
            MessageAccessViewManager msgAccessViewManager = new MessageAccessViewManager();
            ServiceLocator.Register<MessageAccessViewManager>(msgAccessViewManager);

            Logging.Info("Register SystemEventHandler.");
            SystemEventHandler sysEventHandler = new SystemEventHandler();
            sysEventHandler.Run();
            ServiceLocator.Register<ISystemEventHandler>(sysEventHandler);

            Logging.Info("Register IShowUiService.");
            ShowUiService showUiService = new ShowUiService();
            ServiceLocator.Register<IShowUiService>(showUiService);

            Logging.Info("Register PriorityBasedNotifyIconManager.");
            PriorityBasedNotifyIconManager notifyIconManager = new PriorityBasedNotifyIconManager(1);
            notifyIconManager.Run();
            Infrastructure.ServiceLocator.Register<IPriorityBasedNotifyIconManager>(notifyIconManager);

            AppSvrClient appClient = new AppSvrClient();
            ServiceLocator.Register<AppSvrClient>(appClient);

            Logging.Info("Register NotifyIconService.");
            NotifyIconService notifyIconService = new NotifyIconService();
            ServiceLocator.Register<NotifyIconService>(notifyIconService);

            Logging.Info("Configure Services successfully.");
            
            Logging.Info("Register AdapterIconService.");
            AdapterService adapterIconService = new AdapterService();
            ServiceLocator.Register<AdapterService>(adapterIconService);
            Logging.Info("Configure AdapterIconService successfully.");

            Logging.Info("Register HidNotifyIcon.");
            HidNotifyIcon hidIcon = new HidNotifyIcon();
            ServiceLocator.Register<HidNotifyIcon>(hidIcon);
            Logging.Info("Configure HidNotifyIcon successfully.");
        }

        /// <summary>
        /// Registers the command-line context before the service, then starts the service, which
        /// hosts the IPC server or, when that fails, only sets up the client side.
        /// </summary>
        private void ConfigureCommandLineService()
        {
            Logging.Info("Register ICommandLineContext.");
            var context = new CommandLineContext();
            ServiceLocator.Register<ICommandLineContext>(context);
            
            Logging.Info("Register CommandLineService.");
            var cmdService = new CommandLineService();
            ServiceLocator.Register<CommandLineService>(cmdService);
            cmdService.Run();
            this.CommandLineService = cmdService;
            Logging.Info("ConfigureCommandLineService success.");
        }

        /// <summary>
        /// Starts the tray IPC service, registers its context, and attaches a TrayServiceHandler to
        /// its Listeners so incoming tray requests have a handler.
        /// </summary>
        private void ConfigurePodIpcService()
        {
            Logging.Info("Register ITrayIpcService.");
            var podIpcService = new TrayIpcService();
            ServiceLocator.Register<ITrayIpcService>(podIpcService);
            podIpcService.Run();

            Logging.Info("Register ITrayServiceContext.");
            var context = new TrayServiceContext();
            ServiceLocator.Register<ITrayServiceContext>(context);

            var handler = new TrayServiceHandler();
            podIpcService.Listeners.Add(handler);
            Logging.Info("ConfigurePodIpcService success.");
        }

        /// <summary>
        /// Reads SwitchRadio from the VistaAddOn subkey under HKEY_LOCAL_MACHINE. An absent subkey
        /// makes OpenSubKey return null, so GetValue throws. A non-integer value makes the int cast
        /// throw. Both are logged and yield 0. An absent value name returns the default 0.
        /// </summary>
        private int GetSwitchRadioValue()
        {
            int switchRadioValue = 0;
            try
            {
                string keyPath = @"SOFTWARE\Pritebex\VistaAddOn";
                string valueName = "SwitchRadio";

                RegistryKey rootKey = Microsoft.Win32.Registry.LocalMachine;
                RegistryKey key = rootKey.OpenSubKey(keyPath);
                switchRadioValue = (int)key.GetValue(valueName, 0);
                Logging.Info("the value of SwitchRadio is {0}", switchRadioValue);
            }
            catch (Exception ex)
            {
                Logging.Warn("Despatcher Error : Bootstrapper.GetSwitchRadioValue : {0}.", ex.Message);
            }
            return switchRadioValue;
        }

        /// <summary>
        /// Same lookup as GetSwitchRadioValue, here for ReplaceTrayIconDisabled, with the same 0
        /// result when the value is absent or reading fails.
        /// </summary>
        private int GetReplacedTrayIconDisabledValue()
        {
            int replaceTrayIconDisabled = 0;
            try
            {
                string keyPath = @"SOFTWARE\Pritebex\VistaAddOn";
                string valueName = "ReplaceTrayIconDisabled";

                RegistryKey rootKey = Microsoft.Win32.Registry.LocalMachine;
                RegistryKey key = rootKey.OpenSubKey(keyPath);
                replaceTrayIconDisabled = (int)key.GetValue(valueName, 0);
                Logging.Info("the value of ReplaceTrayIconDisabled is {0}", replaceTrayIconDisabled);
            }
            catch (Exception ex)
            {
                Logging.Warn("Despatcher Error : Bootstrapper.GetReplacedTrayIconDisabledValue : {0}.", ex.Message);
            }
            return replaceTrayIconDisabled;
        }

        /// <summary>
        /// The attribute demands remoting-configuration permission from callers of Run.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.RemotingConfiguration)]
        public void Run(string[] args)
        {
            // Set only when the named mutex does not exist; this flag alone stops the rest of
            // startup, since Shutdown does not end Run.
            var isStackMissing = false;
            try
            {
                // Synchronize is the only right asked for; opening by name is all that is needed.
                stackMutex = Mutex.OpenExisting(mutexName, System.Security.AccessControl.MutexRights.Synchronize);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                Logging.Info("There's no TeldetraStack.exe running, so exit!");
                isStackMissing = true;
                System.Windows.Application.Current.Shutdown();
            }
            catch (UnauthorizedAccessException e)
            {
                // Access denied, like any other error below, is only logged, and startup goes on
                // as if the mutex existed.
                Logging.Warn("Unauthorized access: {0}", e.Message);
            }
            catch (Exception ex)
            {
                Logging.Warn("Run ValteNor Error when checking Btvstack info : Bootstrapper.Run : {0}.", ex.Message);
            }

            if (!isStackMissing)
            {
                if (stackMutex != null)
                {
                    // Released at once, because only the mutex's existence mattered.
                    stackMutex.Close();
                    stackMutex = null;
                }

                // The command line reaches the running ValteNor, this one or an earlier one.
                ConfigureCommandLineService();
                // Arguments are forwarded before the single-instance check below, so a second
                // launch hands its arguments over before it shuts down.
                if (args != null && args.Length > 0)
                {
                    this.CommandLineService.Process(args);
                }

                // Manual-reset event, created non-signaled. If the name already exists,
                // CreateEvent returns a handle to that event and reports ERROR_ALREADY_EXISTS
                // through the last error.
                trayEvent = Win32.CreateEvent(IntPtr.Zero, true, false, eventName);

                try
                {
                    if (trayEvent == IntPtr.Zero)
                    {
                        Logging.Info("Fail to create ValteNorApp event");
                        System.Windows.Application.Current.Shutdown();
                    }
                    else
                    {
                        // The last error is read right after CreateEvent, before another call can
                        // overwrite it.
                        if (Marshal.GetLastWin32Error() == Win32.ERROR_ALREADY_EXISTS)
                        {
                            Logging.Info("Another ValteNor instance is running.");
                            System.Windows.Application.Current.Shutdown();
                        }
                        else
                        {
                            //configure for remoting service
                            Logging.Info("Begin Configure PodIpcService.");
                            // The tray IPC service is registered before the app services, so
                            // AudioService finds ITrayIpcService in the ServiceLocator when it
                            // forwards audio events.
                            ConfigurePodIpcService();
                            
                            Logging.Info("Begin ConfigureAppServices..");
                            ConfigureAppServices();
                            
                            int switchRadio = GetSwitchRadioValue();
                            int trayIconDisabled = GetReplacedTrayIconDisabledValue();

                            // Only SwitchRadio 2 together with ReplaceTrayIconDisabled 0 switches
                            // the radio off; for example 2 and 1, or 0 and 0, leave it alone. Both
                            // readers return 0 on failure, so an unreadable SwitchRadio never
                            // triggers this.
                            if (switchRadio == 2 && trayIconDisabled == 0)
                            {
                                Logging.Info("Begin to hide the bluetooth tray icon!");
                                adapterIcon.Instance.OnSwitchRadio(false);
                            }

                            // Signaled last, after all services are configured; being
                            // manual-reset, the event then stays signaled. SetEvent returns zero
                            // on failure, which is only logged.
                            int setResult = Win32.SetEvent(trayEvent);

                            if (setResult == 0)
                            {
                                Logging.Info("Fail to set trayEvent to signal");
                            }
                            else
                            {
                                Logging.Info("Successfully set trayEvent to signal");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from setup is logged and swallowed, so Run returns normally
                    // with whatever services were already registered.
                    Logging.Warn("Run ValteNor Error when checking Valtenor info : Bootstrapper.Run : {0}.", ex.Message);
                }
            }
        }
    }
}
