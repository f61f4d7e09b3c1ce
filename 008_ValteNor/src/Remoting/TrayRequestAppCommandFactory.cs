/*
 * Builds IAppCommand objects for tray requests. When constructed, it scans this assembly for every
 * non-interface type that implements ITrayRequestCommandMaker and creates each one with its
 * parameterless constructor. Make then picks a maker by the request's name and lets it turn the
 * raw data into a command.
 */
using System;
using System.Reflection;
using ValteNor.Infrastructure;

namespace ValteNor.Remoting
{
    internal sealed class TrayRequestAppCommandFactory
    {
        private readonly TrayRequestCommandMakerCollection _makers = new TrayRequestCommandMakerCollection();
        public TrayRequestAppCommandFactory()
        {
            try
            {
                Type interfaceType = typeof(ITrayRequestCommandMaker);
                Assembly asm = Assembly.GetExecutingAssembly();
                foreach (Type type in asm.GetTypes())
                {
                    if (interfaceType.IsAssignableFrom(type) && !type.IsInterface)
                    {
                        Logging.Info("Beging activate type : {0}", type);
                        ITrayRequestCommandMaker maker = (ITrayRequestCommandMaker)Activator.CreateInstance(type);
                        Logging.Info("Activated type : {0}", type);
                        _makers.Add(maker);
                    }
                }
            }
            catch (ReflectionTypeLoadException ex)
            {
                foreach (var exception in ex.LoaderExceptions)
                {
                    Logging.Error(exception.Message);
                }
            }
        }

        /// <summary>
        /// Reads the request already queued on the context. Any exception from the name lookup or
        /// from Process is logged, and null is returned instead.
        /// </summary>
        public IAppCommand Make(ITrayServiceContext context)
        {
            TrayRequest trayRequest = context.GetRequest();
            try
            {
                ITrayRequestCommandMaker maker = _makers[trayRequest.Name];
                IAppCommand cmd = maker.Process(trayRequest.Data, trayRequest.DataSize);
                return cmd;
            }
            catch (Exception e)
            {
                Logging.Error("Unable process the request <{0}> to tray service", trayRequest.Name);
                Logging.Error(e.ToString());
                return null;
            }
        }
    }
}
