/*
 * Wraps the native LE functions: the constructor initializes them and registers a callback that
 * passes each event's data pointer to OnLeEvent. The SendLeCommand overloads map numeric codes, or
 * just their parameter lists, to native calls and return the native FUN_RETURN_CODE as an int.
 * Dispose uninitializes the native layer just once.
 */
using System;

namespace CommApiInterop.TelriRio
{
    public sealed class LeClient : IDisposable
    {
        /// <summary>
        /// Held so the registered delegate stays reachable while native code may call it.
        /// </summary>
        private SafeNativeMethods.LeNotificationDelegate _action;
        public event OnLeEventDelegate OnLeEvent;

        public LeClient()
        {
            SafeNativeMethods.LE_Initialize();
            _action = this.OnLeAgentEvent;
            SafeNativeMethods.LE_RegisterEventCallback(_action);
        }
        /// <summary>
        /// level is read only by codes 1209, 1214 and 1213, which set an alert level or a range;
        /// the other codes ignore it.
        /// </summary>
        public int SendLeCommand(int cmd, Win32.BLUETOOTH_ADDRESS addr, uint level = 0)
        {
            // Starts as UNKNOWN_RETURN_ERROR, so a code not in the switch returns that value
            // without any native call.
            SafeNativeMethods.FUN_RETURN_CODE retCode = SafeNativeMethods.FUN_RETURN_CODE.UNKNOWN_RETURN_ERROR;
            switch (cmd)
            {
                case 1201:
                    retCode = SafeNativeMethods.LE_EnableFindMe(addr);
                    break;
                case 1202:
                    retCode = SafeNativeMethods.LE_EnableProximity(addr);
                    break;
                case 1203:
                    retCode = SafeNativeMethods.LE_DisableFindMe(addr);
                    break;
                case 1204:
                    retCode = SafeNativeMethods.LE_DisableProximity(addr);
                    break;
                case 1101:
                    retCode = SafeNativeMethods.LE_GetStatus(addr);
                    break;
                case 1102:
                    retCode = SafeNativeMethods.LE_IsRemoteDeviceSupportLE(addr);
                    break;
                case 1209:
                    retCode = SafeNativeMethods.LE_SetFindMeAlertLevel(addr, level);
                    break;
                case 1214:
                    retCode = SafeNativeMethods.LE_SetProximityRange(addr, level);
                    break;
                case 1213:
                    retCode = SafeNativeMethods.LE_SetProximityAlertLevel(addr, level);
                    break;
                case 1210:
                    retCode = SafeNativeMethods.LE_IsProximityEnabled(addr);
                    break;
                case 1215:
                    retCode = SafeNativeMethods.LE_DisableUnlockFeature(addr);
                    break;
                case 1216:
                    retCode = SafeNativeMethods.LE_IsUnlockFeatureEnabled(addr);
                    break;
                default:
                    break;
            }
            return (int)retCode;
        }
        /// <summary>
        /// Getter variant: for 1207, 1212 and 1208 the native call receives level by reference; any
        /// other code leaves level unchanged and returns UNKNOWN_RETURN_ERROR.
        /// </summary>
        public int SendLeCommand(int cmd, Win32.BLUETOOTH_ADDRESS addr, ref uint level)
        {
            SafeNativeMethods.FUN_RETURN_CODE retCode = SafeNativeMethods.FUN_RETURN_CODE.UNKNOWN_RETURN_ERROR;
            switch (cmd)
            {
                case 1207:
                    retCode = SafeNativeMethods.LE_GetFindMeAlertLevel(addr, ref level);
                    break;
                case 1212:
                    retCode = SafeNativeMethods.LE_GetProximityRange(addr, ref level);
                    break;
                case 1208:
                    retCode = SafeNativeMethods.LE_GetProximityAlertLevel(addr, ref level);
                    break;
            }
            return (int)retCode;
        }

        /// <summary>
        /// This and the next two overloads use no command code: the parameter list alone selects
        /// the native call, and the buffer at data is passed straight through to it.
        /// </summary>
        public int SendLeCommand(IntPtr data)
        {
            return (int)SafeNativeMethods.LE_GetLocalSupportedProfiles(data);
        }

        public int SendLeCommand(Win32.BLUETOOTH_ADDRESS addr, IntPtr data)
        {
            return (int)SafeNativeMethods.LE_GetRemoteSupportedProfiles(addr, data);
        }
        /// <summary>
        /// cmd is not read; this overload calls GetUserPassword whatever code is given.
        /// </summary>
        public int SendLeCommand(int cmd, Win32.BLUETOOTH_ADDRESS addr, IntPtr data)
        {
            return (int)SafeNativeMethods.GetUserPassword(addr, data);
        }

        #region the native handle methods

        private void OnLeAgentEvent(IntPtr data)
        {
            var handler = OnLeEvent;
            if (handler != null)
            {
                handler(data);
            }
        }
        #endregion

        /// <summary>
        /// Set after the first Dispose so LE_Uninitialize is not called a second time.
        /// </summary>
        bool _dispose;

        public void Dispose()
        {
            if (!_dispose)
            {
                SafeNativeMethods.LE_Uninitialize();
                _dispose = true;
            }
        }
    }
}
