using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace ValteNor.Infrastructure
{
    public interface ILogger
    {
    }

    /// <summary>
    /// The program's services, each one instance. A type mapped to its implementation, or a class
    /// nobody registered, is built on first use (from the registered services its constructor
    /// asks for) and then kept.
    /// </summary>
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        private static readonly Dictionary<Type, Type> _mappings = new Dictionary<Type, Type>();

        public static void Register<T>(T instance)
        {
            lock (_instances) _instances[typeof(T)] = instance;
        }

        public static void Register<TFrom, TTo>() where TTo : TFrom
        {
            lock (_instances) _mappings[typeof(TFrom)] = typeof(TTo);
        }

        public static T GetInstance<T>()
        {
            return (T)GetInstance(typeof(T));
        }

        private static object GetInstance(Type type)
        {
            lock (_instances)
            {
                object instance;
                if (_instances.TryGetValue(type, out instance))
                    return instance;
                Type concrete;
                if (!_mappings.TryGetValue(type, out concrete))
                    concrete = type;
                if (concrete.IsAbstract || concrete.IsInterface)
                    throw new InvalidOperationException("No service is registered for " + type.Name + ".");
                instance = ObjectFactory.Build(concrete, GetInstance);
                _instances[type] = instance;
                return instance;
            }
        }

        /// <summary>Forgets every service, for a fresh start.</summary>
        internal static void Reset()
        {
            lock (_instances)
            {
                _instances.Clear();
                _mappings.Clear();
            }
        }
    }

    /// <summary>
    /// Builds view models from the instances registered with it: each constructor parameter gets
    /// the registered instance of its type, or null when none was registered.
    /// </summary>
    public class ObjectFactory
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public void Register<T>(T instance)
        {
            _instances[typeof(T)] = instance;
        }

        public T Create<T>()
        {
            return (T)Create(typeof(T));
        }

        public object Create(Type type)
        {
            return Build(type, t =>
            {
                object instance;
                return _instances.TryGetValue(t, out instance) ? instance : null;
            });
        }

        /// <summary>Calls the constructor with the most parameters, each given by resolve.</summary>
        internal static object Build(Type type, Func<Type, object> resolve)
        {
            ConstructorInfo constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
                throw new InvalidOperationException(type.Name + " has no public constructor.");
            object[] args = constructor.GetParameters().Select(p => resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(args);
        }
    }

    /// <summary>The program's log, written to the trace listeners.</summary>
    public static class Logging
    {
        public static void Info(string format, params object[] args) { Write("INFO", format, args); }
        public static void Warn(string format, params object[] args) { Write("WARN", format, args); }
        public static void Error(string format, params object[] args) { Write("ERROR", format, args); }

        private static void Write(string level, string format, object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + level + " " + text);
        }
    }

    public interface IAppCommand
    {
        void Execute();
    }

    /// <summary>Marks a view model that is a page of a window.</summary>
    public interface IContentable
    {
    }
}

namespace ValteNor.Services
{
    /// <summary>The program's logger, as the locator hands it out.</summary>
    public class Logger : ValteNor.Infrastructure.ILogger
    {
    }
}
