/*
 * Lets launches of the app pass command-line arguments to one process through a .NET Remoting IPC
 * port. Run first tries to host a singleton CommandLineHandler on the named port. Whether or not
 * that works, it then connects a client proxy to the same URI, so Process reaches the handler in
 * whichever process owns the port.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using ValteNor.Infrastructure;

namespace ValteNor.Remoting
{
    internal class CommandLineService
    {
        private const string VALTENOR_IPC_PORT_NAME = "valtenor.bluetooth.pritebex.com";
        private const string VALTENOR_COMMAND_SERVICE_NAME = "command";

        private ICommandLineHandler _handler;
        /// <summary>
        /// True when hosting the server failed in Run; stays false in the process that owns the
        /// port.
        /// </summary>
        private bool _isRunning;

        public CommandLineService()
        {
        }

        private void ConfigureServer()
        {
            IDictionary properties = new Hashtable();
            properties["portName"] = VALTENOR_IPC_PORT_NAME;
            // Limits connections to the current Windows account.
            properties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;

            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            // Low limits which types the binary formatter will deserialize from callers.
            serverProvider.TypeFilterLevel = TypeFilterLevel.Low;

            IpcServerChannel channel = new IpcServerChannel(properties, serverProvider);
            // The true argument turns on channel security.
            ChannelServices.RegisterChannel(channel, true);

            ChannelDataStore channelData = (ChannelDataStore)channel.ChannelData;
            foreach (String uri in channelData.ChannelUris)
            {
                Logging.Info("The valtenor channel URI is {0}.", uri);
            }
            
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(CommandLineHandler), VALTENOR_COMMAND_SERVICE_NAME,
                                                                    WellKnownObjectMode.Singleton);
        }

        private void InitializeHandler()
        {
            // The proxy is made without contacting the server, so an absent host shows up only
            // when Process calls through it.
            IpcClientChannel channel = new IpcClientChannel();
            string path = string.Format("ipc://{0}/{1}", VALTENOR_IPC_PORT_NAME, VALTENOR_COMMAND_SERVICE_NAME);

            ChannelServices.RegisterChannel(channel, true);
            _handler = Activator.GetObject(typeof(ICommandLineHandler), path) as ICommandLineHandler;
        }

        public void Run()
        {
            try
            {
                ConfigureServer();
            }
            catch
            {
                // Any failure, such as the port name being held by another instance, counts as the
                // app already running; the client is still set up below.
                _isRunning = true;
            }

            InitializeHandler();
        }

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        public void Process(String[] args)
        {
            try
            {
                // File names are resolved here, where the command was typed.
                _handler.Process(CommandLineHandler.ResolveFiles(args));
            }
            catch(Exception ex)
            {
                // Remoting and handler failures are logged, not rethrown, so startup goes on.
                Logging.Error(ex.ToString());
            }
        }
    }
}
