using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ValteNor.Remoting;

namespace ValteNor.Infrastructure
{
    public delegate void SystemEventHandleDelegate(int msg, IntPtr wParam, IntPtr lParam, ref bool handled);

    /// <summary>The hidden window whose messages the tray icons listen to.</summary>
    public interface ISystemEventHandler
    {
        IntPtr Handle { get; }
        void RegisterEventHandler(SystemEventHandleDelegate handler);
        void DeregisterEventHandler(SystemEventHandleDelegate handler);
    }

    /// <summary>The tray IPC: events sent to the stack's clients.</summary>
    public interface ITrayIpcService
    {
        bool FireEvent(Guid source, uint eventType, IntPtr data, uint dataSize);
    }

    public interface ITrayRequestCommandMaker
    {
        string Request { get; }
        IAppCommand Process(IntPtr data, uint dataSize);
    }

    public interface ITrayRequestListener
    {
        bool CanProcessTrayRequest(Guid serviceId, string request, IntPtr data, uint dataSize);
        void ProcessTrayRequest(Guid serviceId, string request, IntPtr data, uint dataSize);
    }

    internal interface ITrayServiceContext
    {
        void QueueRequest(TrayRequest request);
        TrayRequest GetRequest();
        void Post(Action<object> callback, object state);
    }

    public interface ICommandLineContext
    {
        void QueueCommand(string[] args);
        string[] GetCommand();
        void Post(Action<object> callback, object state);
    }

    public interface ICommandLineHandler
    {
        void Process(string[] args);
    }

    /// <summary>
    /// The program's texts, read from the locale file beside it (Resources/Strings.xml): each
    /// resource id holds its keys and texts.
    /// </summary>
    public sealed class ResourceManager
    {
        private static ResourceManager _current;
        private readonly Dictionary<string, Dictionary<string, object>> _resources = new Dictionary<string, Dictionary<string, object>>();

        public static ResourceManager Current
        {
            get { return _current ?? (_current = new ResourceManager(Path.Combine(Path.GetDirectoryName(typeof(ResourceManager).Assembly.Location), "Resources", "Strings.xml"))); }
        }

        public ResourceManager(string localeFile)
        {
            if (!File.Exists(localeFile))
                return;
            foreach (XElement resource in XDocument.Load(localeFile).Root.Elements("resource"))
            {
                _resources[(string)resource.Attribute("id")] = resource.Elements("string").ToDictionary(s => (string)s.Attribute("key"), s => (object)s.Value);
            }
        }

        /// <summary>The texts of one resource id, by key.</summary>
        public IDictionary<string, object> GetLocalizationResource(string id)
        {
            Dictionary<string, object> resource;
            return _resources.TryGetValue(id, out resource) ? resource : new Dictionary<string, object>();
        }

        public T GetLocalizationResource<T>(string id, string key)
        {
            object value;
            return GetLocalizationResource(id).TryGetValue(key, out value) ? (T)value : default(T);
        }

        /// <summary>Writes a file embedded in the program (named by its path, e.g. "Resources/ContactsTemplate.xls") to disk.</summary>
        public void WriteResourceToFile(string resourcePath, string file)
        {
            Assembly assembly = typeof(ResourceManager).Assembly;
            using (Stream resource = assembly.GetManifestResourceStream(resourcePath))
            {
                if (resource == null)
                    throw new FileNotFoundException("No resource " + resourcePath + " in the program.", resourcePath);
                using (FileStream output = File.Create(file))
                    resource.CopyTo(output);
            }
        }
    }
}

namespace ValteNor
{
    /// <summary>Where the program keeps its files.</summary>
    public static class Folders
    {
        /// <summary>The folder of a device's pulled phonebook and SIM store, made when missing.</summary>
        public static string GetArchiveFolderForBluetooth(byte[] raw8)
        {
            string name = string.Concat(CommApiInterop.CommApi.ToPlain6BluetoothAddress(raw8).Select(b => b.ToString("x2")));
            string folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValteNor"), name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

namespace ValteNor.Remoting
{
    using ValteNor.Commands;
    using ValteNor.Infrastructure;

    /// <summary>
    /// Receives a command line, from this start or from a later one through the command-line
    /// service, and runs it as a command on the UI thread.
    /// </summary>
    public class CommandLineHandler : MarshalByRefObject, ICommandLineHandler
    {
        public void Process(string[] args)
        {
            ICommandLineContext context = ServiceLocator.GetInstance<ICommandLineContext>();
            context.QueueCommand(args);
            context.Post(state =>
            {
                IAppCommand command = MakeCommand(context.GetCommand());
                if (command != null)
                    command.Execute();
            }, null);
        }

        /// <summary>
        /// /? or /help shows the help, /shutdown ends the program, and file names (with /to and a
        /// device address, or with the device chosen later) are sent. Anything else shows the help.
        /// </summary>
        internal static IAppCommand MakeCommand(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;
            string first = args[0].TrimStart('/', '-').ToLowerInvariant();
            if (first == "shutdown")
                return new ShutdownCommand();
            if (first == "send")
            {
                List<string> files = new List<string>();
                string target = null;
                for (int i = 1; i < args.Length; i++)
                {
                    if (args[i].TrimStart('/', '-').ToLowerInvariant() == "to" && i + 1 < args.Length)
                        target = args[++i];
                    else
                        files.Add(Path.GetFullPath(args[i]));
                }
                if (files.Count > 0)
                    return target == null ? new SendFilesCommand(files) : new SendFilesCommand(files, target);
            }
            return new DisplayHelpMessageCommand();
        }

        /// <summary>
        /// The command line with /send's file names made full in the folder where it was typed,
        /// before it goes to the running instance, whose folder may be another.
        /// </summary>
        internal static string[] ResolveFiles(string[] args)
        {
            if (args == null || args.Length == 0 || args[0].TrimStart('/', '-').ToLowerInvariant() != "send")
                return args;
            string[] resolved = (string[])args.Clone();
            for (int i = 1; i < resolved.Length; i++)
            {
                if (resolved[i].TrimStart('/', '-').ToLowerInvariant() == "to" && i + 1 < resolved.Length)
                    i++;
                else
                    resolved[i] = Path.GetFullPath(resolved[i]);
            }
            return resolved;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
