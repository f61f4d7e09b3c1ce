/*
 * Receives tray requests and turns those meant for ValteNorService into application commands. Each
 * request is wrapped in a TrayRequest and queued on the shared ITrayServiceContext before the
 * factory runs, because the factory reads it back from there. The resulting command is posted
 * through the context to run later, and its exceptions are logged.
 */
using System;
using ValteNor.Infrastructure;
using ValteNor.Services;
using CommApiInterop;

namespace ValteNor.Remoting
{
    internal class TrayServiceHandler : ITrayRequestListener
    {
        private readonly TrayRequestAppCommandFactory _factory = new TrayRequestAppCommandFactory();
        public TrayServiceHandler()
        {

        }
        #region ITrayRequestListener 成员

        /// <summary>
        /// Claims a request only by service id; the request name is checked later, when the factory
        /// looks up a maker.
        /// </summary>
        public bool CanProcessTrayRequest(Guid serviceId, string request, IntPtr data, uint dataSize)
        {
            return serviceId == ValteNorService.ServiceId;
        }

        public void ProcessTrayRequest(Guid serviceId, string request, IntPtr data, uint dataSize)
        {
            var context = ServiceLocator.GetInstance<ITrayServiceContext>();
            TrayRequest trayRequest = new TrayRequest();
            trayRequest.Name = request;
            trayRequest.Data = data;
            trayRequest.DataSize = dataSize;
            // Must come before Make, which gets the request back through context.GetRequest.
            context.QueueRequest(trayRequest);
            var cmd = _factory.Make(context);
            if (cmd == null)
            {
                Logging.Warn("The ValteNor service request is invalid");
                return;
            }

            // Passes the command as the Post state, and the callback casts it back. An exception
            // while it executes is logged and does not reach the caller of Post.
            context.Post((state) =>
            {
                try
                {
                    IAppCommand currCmd = (IAppCommand)state;
                    currCmd.Execute();
                }
                catch (Exception ex)
                {
                    Logging.Error(ex.ToString());
                }
            }, cmd);
        }

        #endregion 
    }
}
