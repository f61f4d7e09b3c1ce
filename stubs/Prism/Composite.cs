// Stand-in for Prism 2 (the Composite Application Library): the members Win7UI and its modules
// use, working as Prism does: the bootstrapper's run order, a folder module catalog, regions
// over ItemsControls, an event aggregator and a delegate command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Unity;
using Unity.Lifetime;

namespace Microsoft.Practices.Composite
{
    /// <summary>Something that can be the active view or module.</summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }
    }
}

namespace Microsoft.Practices.Composite.Logging
{
    public interface ILoggerFacade
    {
        /// <summary>
        /// Takes only the message; Prism's ILoggerFacade.Log also takes a category and a priority.
        /// </summary>
        void Log(string message);
    }
}

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    public interface IModuleCatalog
    {
        /// <summary>The module types, in the order they are to be initialized.</summary>
        IEnumerable<Type> Modules { get; }
        void Initialize();
    }

    /// <summary>Finds the modules in the assemblies (*.dll) of a folder.</summary>
    public class DirectoryModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        public string ModulePath { get; set; }

        public IEnumerable<Type> Modules { get { return _modules; } }

        public void Initialize()
        {
            _modules.Clear();
            string folder = ModulePath == null ? null : ModulePath.Replace('\\', Path.DirectorySeparatorChar);
            if (folder == null || !Directory.Exists(folder))
                return;
            // Modules start in file-name order, then in each assembly's type order, and
            // ModuleAttribute is never read; Prism orders modules by their declared dependencies.
            foreach (string file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (Exception e) when (e is BadImageFormatException || e is ReflectionTypeLoadException || e is FileLoadException)
                {
                    continue;
                }
                _modules.AddRange(types.Where(t => typeof(IModule).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract));
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Regions
{
    public interface IRegion
    {
        string Name { get; }
        IEnumerable<object> Views { get; }
        IRegionManager Add(object view, string viewName);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }
        bool ContainsRegionWithName(string regionName);
        void Add(IRegion region);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    /// <summary>A region over an ItemsControl: each view added becomes one of its items.</summary>
    public class ItemsControlRegion : IRegion
    {
        private readonly ItemsControl _host;
        private readonly Dictionary<string, object> _named = new Dictionary<string, object>();

        public ItemsControlRegion(string name, ItemsControl host, IRegionManager manager)
        {
            Name = name;
            _host = host;
            RegionManager = manager;
        }

        public string Name { get; }
        public IRegionManager RegionManager { get; }
        public IEnumerable<object> Views { get { return _host.Items.Cast<object>(); } }

        public IRegionManager Add(object view, string viewName)
        {
            if (viewName != null)
            {
                if (_named.ContainsKey(viewName))
                    throw new InvalidOperationException("A view named " + viewName + " is in the region already.");
                _named[viewName] = view;
            }
            _host.Items.Add(view);
            return RegionManager;
        }
    }

    public class RegionManager : IRegionManager
    {
        private static readonly List<KeyValuePair<ItemsControl, string>> _pending = new List<KeyValuePair<ItemsControl, string>>();

        public RegionManager()
        {
            Regions = new RegionCollection();
        }

        public IRegionCollection Regions { get; }

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        public static void SetRegionName(DependencyObject element, string name) { element.SetValue(RegionNameProperty, name); }
        public static string GetRegionName(DependencyObject element) { return (string)element.GetValue(RegionNameProperty); }
        public static void SetRegionManager(DependencyObject element, IRegionManager manager) { element.SetValue(RegionManagerProperty, manager); }
        public static IRegionManager GetRegionManager(DependencyObject element) { return (IRegionManager)element.GetValue(RegionManagerProperty); }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemsControl host = d as ItemsControl;
            if (host != null && e.NewValue != null)
                lock (_pending) _pending.Add(new KeyValuePair<ItemsControl, string>(host, (string)e.NewValue));
        }

        /// <summary>Makes a region of each named ItemsControl inside the shell the manager is attached to.</summary>
        public static void UpdateRegions(DependencyObject shell)
        {
            IRegionManager manager = GetRegionManager(shell);
            if (manager == null)
                return;
            lock (_pending)
            {
                foreach (var entry in _pending.ToList())
                {
                    if (!IsInside(entry.Key, shell) || manager.Regions.ContainsRegionWithName(entry.Value))
                        continue;
                    manager.Regions.Add(new ItemsControlRegion(entry.Value, entry.Key, manager));
                    _pending.Remove(entry);
                }
            }
        }

        private static bool IsInside(DependencyObject element, DependencyObject ancestor)
        {
            for (DependencyObject d = element; d != null; d = LogicalTreeHelper.GetParent(d))
            {
                if (d == ancestor)
                    return true;
            }
            return false;
        }

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

            public IRegion this[string regionName]
            {
                get
                {
                    IRegion region;
                    if (!_regions.TryGetValue(regionName, out region))
                        throw new KeyNotFoundException("No region is named " + regionName + ".");
                    return region;
                }
            }

            public bool ContainsRegionWithName(string regionName) { return _regions.ContainsKey(regionName); }
            public void Add(IRegion region) { _regions.Add(region.Name, region); }
            public IEnumerator<IRegion> GetEnumerator() { return _regions.Values.GetEnumerator(); }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }
}

namespace Microsoft.Practices.Composite.Events
{
    public abstract class EventBase
    {
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>One event object per event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                EventBase e;
                if (!_events.TryGetValue(typeof(TEventType), out e))
                    _events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }

    public class SubscriptionToken
    {
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    /// <summary>An event with a payload; subscribers are called on the publisher's thread.</summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> _subscribers = new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        /// <summary>
        /// The action is held by a strong reference until Unsubscribe; Prism's default subscription
        /// keeps only a weak reference, so the subscriber can still be collected.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            SubscriptionToken token = new SubscriptionToken();
            lock (_subscribers) _subscribers.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(token, action));
            return token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscribers) _subscribers.RemoveAll(s => s.Key == token);
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] actions;
            lock (_subscribers) actions = _subscribers.Select(s => s.Value).ToArray();
            foreach (Action<TPayload> action in actions)
                action(payload);
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null) { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            if (executeMethod == null)
                throw new ArgumentNullException("executeMethod");
            _execute = executeMethod;
            _canExecute = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) { return _canExecute == null || _canExecute((T)parameter); }
        public void Execute(object parameter) { _execute((T)parameter); }
        public void RaiseCanExecuteChanged() { CanExecuteChanged?.Invoke(this, EventArgs.Empty); }
    }
}

namespace Microsoft.Practices.Composite.UnityExtensions
{
    /// <summary>
    /// Runs the application's start in Prism's order: the container, its configuration, the
    /// shell with its regions, then every module of the catalog, each made by the container and
    /// initialized.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        protected IUnityContainer Container { get; private set; }

        public void Run()
        {
            Container = new UnityContainer();
            ConfigureContainer();
            DependencyObject shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, Container.Resolve<IRegionManager>());
                RegionManager.UpdateRegions(shell);
            }
            InitializeModules();
        }

        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<IUnityContainer>(Container);
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
            IModuleCatalog catalog = GetModuleCatalog() ?? new DirectoryModuleCatalog();
            Container.RegisterInstance<IModuleCatalog>(catalog);
        }

        protected abstract DependencyObject CreateShell();

        protected virtual IModuleCatalog GetModuleCatalog()
        {
            return null;
        }

        protected virtual void InitializeModules()
        {
            IModuleCatalog catalog = Container.Resolve<IModuleCatalog>();
            catalog.Initialize();
            foreach (Type type in catalog.Modules)
                ((IModule)Container.Resolve(type)).Initialize();
        }
    }
}
