/*
 * Turns notify requests from AppSvrClient into tray notifications. The constructor subscribes
 * OnNotifyRequestHandler, which dispatches on notifyId to one Notify method per kind. Each method
 * builds a SystemTrayIcon with PermissionHelper text and passes it to the
 * IPriorityBasedNotifyIconManager resolved from ServiceLocator on every call, along with a
 * per-kind number, popup type, uuid and extension object. The finalizer disposes the client.
 */
using System;
using System.Windows;
using ValteNor.Infrastructure;
using ValteNor.Infrastructure.Events;
using ValteNor.NotifyIcons;
using ValteNor.Toolkit;
using CommApiInterop;
using CommApiInterop.TelriRio;

namespace ValteNor.Services
{
	public class NotifyIconService
	{
        private AppSvrClient pAppSvrClient = null;
        public NotifyIconService()
        {
            // The client is kept in the field so that the finalizer can dispose it.
            pAppSvrClient = ServiceLocator.GetInstance<AppSvrClient>();
            pAppSvrClient.OnNotifyRequest += OnNotifyRequestHandler; 
        }
        ~NotifyIconService()
        {
            pAppSvrClient.Dispose();
        }

		/// <summary>
		/// notifyId is cast to NotifyRequestType; values outside the four handled cases are only
		/// logged with their raw number.
		/// </summary>
		public void OnNotifyRequestHandler(ref CommApi.NotifyInfo info, IntPtr pContext)
		{
			switch ((NotifyRequestType)info.notifyId)
			{
				case NotifyRequestType.NOTIFY_REQUEST_PERMISSION:
                {
				    Logging.Info("****************Receive Permission Notify Request**************************");
                    NotifyUserPermission(info.trayInfo, info.uuid);
                    break;
                }
				case NotifyRequestType.NOTIFY_REQUEST_CONNECTED:
				{
				    Logging.Info("****************Receive Connected Notify Request**************************");
					NotifyConnected (info.trayInfo, info.uuid);
					break;
				}
				case NotifyRequestType.NOTIFY_REQUEST_COMPLETE:
				{
				    Logging.Info("****************Receive Complete Notify Request**************************");
					NotifyCompleted (info.trayInfo, info.uuid);
					break;
				}
				case NotifyRequestType.NOTIFY_REQUEST_UNDISCOVERABLE:
				{
				    Logging.Info("****************Receive Undiscoverable Notify Request**************************");
					NotifyUndiscoverable ();
					break;
				}
				default:
				{
				    Logging.Info("****************Receive Unknown Notify Request with notify ID : {0}**************************", info.notifyId);
					break;
				}
			}
		}

		public void NotifyUserPermission(CommApi.TrayInfo info, uint uuid)
		{
            var sti = new SystemTrayIcon
			{
				NotifyInfo = PermissionHelper.GetNotifyInfo(info.addr,uuid),
				NotifyInfoTitle = PermissionHelper.GetNotifyTitle(),
			};

			var iconMgr = ServiceLocator.GetInstance<IPriorityBasedNotifyIconManager>();
		    // The extension carries both the local and the remote address from the tray info.
		    var extension = new PermissionRequestExtension()
		                    {
		                        localAddr = info.localAddr,
                                addr = info.addr
		                    };
            // Permission passes 4 as the second argument; the other kinds in this class pass 2 or
            // 3.
            iconMgr.DisplayNotifyIcon(sti, 4, (int)NotifyInfoType.OPERATIONPOPMSGTYPE_PERMISSION,uuid,extension);
		}
		
		public void NotifyConnected (CommApi.TrayInfo info, uint uuid)
		{
            var sti = new SystemTrayIcon
			{
			    NotifyInfo = PermissionHelper.GetConnectedNotifyInfo (info.addr,uuid),
			    NotifyInfoTitle = PermissionHelper.GetConnectedNotifyTitle(),
			};

			var iconMgr = ServiceLocator.GetInstance<IPriorityBasedNotifyIconManager>();
			// Connected passes the raw remote address itself as the extension object instead of a
			// wrapper type.
			iconMgr.DisplayNotifyIcon (sti, 2, (int)NotifyInfoType.OPERATIONPOPMSGTYPE_CONNECTED, uuid, info.addr);
		}
		public void NotifyCompleted (CommApi.TrayInfo info, uint uuid)
		{
		    var sti = new SystemTrayIcon
			{
				NotifyInfo = PermissionHelper.GetCompletedNotifyInfo(info, uuid),
				NotifyInfoTitle = PermissionHelper.GetCompleteNotifyTitle()
			};

		    // Completed notifications always carry the remote address; the switch below decides
		    // whether they also carry a folder.
		    var ce = new CompletedNotifyExtension()
		             {
		                 addr = info.addr
		             };
            // Only uuid 4357, 4358 and 4379 set needSchedule and copy pathName into folder; for
            // any other uuid, needSchedule is false and folder is left unset.
            switch (uuid)
            {
                case 4357:
                case 4358:
                case 4379:
                    ce.needSchedule = true;
                    ce.folder = info.pathName;
                    break;
                default:
                    ce.needSchedule = false;
                    break;
            }

		    var iconMgr = ServiceLocator.GetInstance<IPriorityBasedNotifyIconManager>();
			iconMgr.DisplayNotifyIcon (sti, 3,(int)NotifyInfoType.OPERATIONPOPMSGTYPE_FINISHED,uuid,ce);
		}
		/// <summary>
		/// Takes no request data: the icon passes uuid 0 and a null extension, and its text comes
		/// only from PermissionHelper.
		/// </summary>
		public void NotifyUndiscoverable ()
		{
            var sti = new SystemTrayIcon
			{
				NotifyInfoTitle = PermissionHelper.GetBluetoothInfoTitle (),
				NotifyInfo = PermissionHelper.GetBluetoothRadioUndiscoverableTip ()
			};

		    var iconMgr = ServiceLocator.GetInstance<IPriorityBasedNotifyIconManager>();
			iconMgr.DisplayNotifyIcon(sti, 2, (int)ValteNor.NotifyIcons.NotifyInfoType.OPERATIONPOPMSGTYPE_BLUETOOTHINFO, 0u, null);
		}
	}
}
