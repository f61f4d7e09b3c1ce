using System;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using static CommApiInterop.CommApi;

namespace CommApiInterop.TelriRio
{
    /// <summary>
    /// 블루투스 Application Service와 통신을 수행하는 클래스입니다.
    /// </summary>
    public sealed class AppSvrClient : IDisposable
    {
        #region Event Handlers
        /// <summary>
        /// Notify Call이 있을 때 발생합니다.
        /// </summary>
        public event AppSvrNotificationHandlerProc OnNotifyRequest;
        /// <summary>
        /// Modules Loaded 이벤트 발생시
        /// </summary>
        public event AppSvrNotifyHandlerProc OnGetLoadedModules;
        /// <summary>
        /// Device unavailable 이벤트 발생시 
        /// </summary>
        public event AppSvrNotifyHandlerProc OnDeviceUnavailable;
        /// <summary>
        /// 어댑터 활성화 성공시 이벤트 발생
        /// </summary>
        public event AppSvrNotifyHandlerProc OnDeviceEnable;
        /// <summary>
        /// 어댑터가 비활성화되었을 때 이벤트 발생
        /// </summary>
        public event AppSvrNotifyHandlerProc OnDeviceDisable;
        /// <summary>
        /// 블루투스 제거 이벤트 발생
        /// </summary>
        public event AppSvrNotifyHandlerProc OnDeviceRemoved;
        /// <summary>
        /// 블루투스 가용시 이벤트 발생
        /// </summary>
        public event AppSvrNotifyHandlerProc OnDeviceAdded;
        /// <summary>
        /// 라디오가 On되었을 때 이벤트
        /// </summary>
        public event AppSvrNotifyHandlerProc OnRadioOn;
        /// <summary>
        /// 라디오가 Off 되었을 때 이벤트
        /// </summary>
        public event AppSvrNotifyHandlerProc OnRadioOff;
        #endregion

        /// <summary>
        /// These delegates are kept in fields so the garbage collector cannot collect them while
        /// native code still holds the function pointers made from them. A delegate held only by a
        /// local would be collected after the constructor, and the next native callback would jump
        /// into freed memory.
        /// </summary>
        private SafeNativeMethods.AppSvrNotificationHandler _notifyDel;     ///<summary>C-Wrapper Notify Call</summary>
        private SafeNativeMethods.AppSvrNotifyHandler _getLoadedModulesDel; ///<summary> C-Wrapper GetLoadedModules</summary>
        private SafeNativeMethods.AppSvrNotifyHandler _deviceUnavailableDel;///<summary> C-Wrapper DeviceUnavailable</summary>
        private SafeNativeMethods.AppSvrNotifyHandler _deviceEnable;        ///<summary>C-Wrapper 어댑터 활성화 </summary>
        private SafeNativeMethods.AppSvrNotifyHandler _deviceDisable;       ///<summary>C-Wrapper 어댑터 비활성화</summary>
        private SafeNativeMethods.AppSvrNotifyHandler _deviceRemoved;       ///<summary>C-Wrapper 블루투스 삭제 </summary>
        private SafeNativeMethods.AppSvrNotifyHandler _deviceAdded;         ///<summary>C-Wrapper 블루투스 가용</summary>
        private SafeNativeMethods.AppSvrNotifyHandler _radioOn;             ///<summary>C-Wrapper 라디오 On</summary>
        private SafeNativeMethods.AppSvrNotifyHandler _radioOff;            ///<summary>C-Wrapper 라디오 Off</summary>
        /// <summary>
        /// This is read once, at the end of the constructor, and nothing in this class updates it
        /// afterwards. Later adapter or radio changes show up only through the events.
        /// </summary>
        public bool _bDeviceDisable = false;                             ///<summary> 얻어온 값을 저장하기 위해</summary>
        private bool _dispose = false;                                      ///<summary> Dispose 상태값</summary>

        #region Public Method
        /// <summary>
        /// Bluetooth Application Object Manager를 생성합니다. 
        /// 생성되지 못하는 경우는 Microsoft Bluetooth 프로토콜 스택이나 CSR 블루투스 스택을
        /// 설치하지 않은 경우입니다. 이벤트 핸들러를 추가해줘야 합니다. <br/>
        /// <see cref="OnNotifyRequest"/>
        /// <see cref="OnGetLoadedModules"/>
        /// <see cref="OnDeviceUnavailable"/>
        /// <see cref="OnDeviceEnable"/>
        /// <see cref="OnDeviceDisable"/>
        /// <see cref="OnDeviceRemoved"/>
        /// <see cref="OnDeviceAdded"/>
        /// <see cref="OnRadioOn"/>
        /// <see cref="OnRadioOff"/>
        /// </summary>
        public AppSvrClient()
        {
            //핸들러 초기화
            SafeNativeMethods.AppSvr_Initialize();

            //Notify Call 설정
            _notifyDel = new SafeNativeMethods.AppSvrNotificationHandler(this.OnNotify);
            // Each native notification gets its own wrapper method, which lets every one be
            // forwarded to a distinct public event with the same signature.
            _getLoadedModulesDel = new SafeNativeMethods.AppSvrNotifyHandler(this.OnGetModules);
            _deviceUnavailableDel = new SafeNativeMethods.AppSvrNotifyHandler(this.OnDeviceNotify);
            _deviceEnable = new SafeNativeMethods.AppSvrNotifyHandler(this.OnAdapterOnNotify);
            _deviceDisable = new SafeNativeMethods.AppSvrNotifyHandler(this.OnAdapterOffNotify);
            _deviceRemoved = new SafeNativeMethods.AppSvrNotifyHandler(this.OnRemoveDeviceNotify);
            _deviceAdded = new SafeNativeMethods.AppSvrNotifyHandler(this.OnAddDeviceNotify);
            _radioOn = new SafeNativeMethods.AppSvrNotifyHandler(this.OnRadioOnNotify);
            _radioOff = new SafeNativeMethods.AppSvrNotifyHandler(this.OnRadioOffNotify);
            // Registration comes after AppSvr_Initialize and after every delegate field is
            // assigned, so each pointer handed to native code refers to a delegate that is already
            // rooted by this object. The second argument is always IntPtr.Zero, so handlers
            // receive a zero pContext.
            SafeNativeMethods.AppSvr_RegisterNotification(
                Marshal.GetFunctionPointerForDelegate(_notifyDel), IntPtr.Zero);
            SafeNativeMethods.AppSvr_LoadedModuleRegisterNotification(
                Marshal.GetFunctionPointerForDelegate(_getLoadedModulesDel), IntPtr.Zero);
            SafeNativeMethods.AppSvr_RegisterDeviceUnavailableNotification(
                Marshal.GetFunctionPointerForDelegate(_deviceUnavailableDel), IntPtr.Zero);
            SafeNativeMethods.AppSvr_RegisterDeviceEnabledNotification(
                Marshal.GetFunctionPointerForDelegate(_deviceEnable), IntPtr.Zero);
            SafeNativeMethods.AppSvr_RegisterDeviceDisabledNotification(
                Marshal.GetFunctionPointerForDelegate(_deviceDisable), IntPtr.Zero);
            SafeNativeMethods.AppSvr_RegisterRemoveDeviceNotification(
                Marshal.GetFunctionPointerForDelegate(_deviceRemoved), IntPtr.Zero);
            SafeNativeMethods.AppSvr_RegisterAddDeviceNotification(
                Marshal.GetFunctionPointerForDelegate(_deviceAdded), IntPtr.Zero);
            SafeNativeMethods.AppSvr_RegisterRadioOnNotification(
                Marshal.GetFunctionPointerForDelegate(_radioOn), IntPtr.Zero);
            SafeNativeMethods.AppSvr_RegisterRadioOffNotification(
                Marshal.GetFunctionPointerForDelegate(_radioOff), IntPtr.Zero);

            //블루투스가 On인지 Off인지 확인한다.
            _bDeviceDisable = SafeNativeMethods.IsBluetoothInterfaceDisabled();
        }
        /// <summary>
        /// 사용한 객체를 해제합니다.
        /// </summary>
        ~AppSvrClient()
        {
            // The finalizer calls Dispose(false) so that native registrations are still released
            // when Dispose was never called. Dispose() calls SuppressFinalize, so this only runs
            // for instances that were not disposed explicitly.
            Dispose(false);
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Notify Call C-Wrapper 핸들러
        /// </summary>
        /// <param name="info">이벤트 호출 정보</param>
        /// <param name="pContext">추가 정보(not use null)</param>
        private void OnNotify(ref CommApi.NotifyInfo info, IntPtr pContext)
        {
            // The null check means a callback with no subscriber is dropped silently. It is not
            // queued for handlers that subscribe later.
            if (OnNotifyRequest != null)
            {
                // Any exception from a subscriber is discarded so it never travels back across the
                // native callback boundary. Because of this, a failing handler gives no sign to
                // the caller, and other handlers later in the multicast list are skipped. The info
                // struct is passed by ref, so a subscriber can change the caller's copy.
                try { OnNotifyRequest(ref info, pContext); }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Modules Loaded C-Wrapper 핸들러
        /// </summary>
        /// <param name="param">numberOfModule list</param>
        /// <param name="size">list size.</param>
        /// <param name="pContext">not use null</param>
        private void OnGetModules(IntPtr param, uint size, IntPtr pContext)
        {
            if (OnGetLoadedModules != null)
            {
                // The pointer and size come straight from native code and are passed on without
                // being read here. Whether they are valid past this call depends on the native
                // side.
                try { OnGetLoadedModules(param, size, pContext); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Device Unavailable Event Handler
        /// </summary>
        /// <param name="param">not use null</param>
        /// <param name="size">num of device handle</param>
        /// <param name="pContext">not use null</param>
        private void OnDeviceNotify(IntPtr param, uint size, IntPtr pContext)
        {
            if (OnDeviceUnavailable != null)
            {
                // The same pattern is used for each notification: check for subscribers, then
                // swallow any exception so it cannot reach native code.
                try { OnDeviceUnavailable(param, size, pContext); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Device On Event Handler
        /// </summary>
        /// <param name="param">not use null</param>
        /// <param name="size">num of device handle</param>
        /// <param name="pContext">not use null</param>
        private void OnAdapterOnNotify(IntPtr param, uint size, IntPtr pContext)
        {
            if (OnDeviceEnable != null)
            {
                try { OnDeviceEnable(param, size, pContext); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Device Off Event Handler
        /// </summary>
        /// <param name="param">not use null</param>
        /// <param name="size">num of device handle</param>
        /// <param name="pContext">not use null</param>
        private void OnAdapterOffNotify(IntPtr param, uint size, IntPtr pContext)
        {
            if (OnDeviceDisable != null)
            {
                try { OnDeviceDisable(param, size, pContext); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Device Remove Event Handler
        /// </summary>
        /// <param name="param">not use null</param>
        /// <param name="size">num of device handle</param>
        /// <param name="pContext">not use null</param>
        private void OnRemoveDeviceNotify(IntPtr param, uint size, IntPtr pContext)
        {
            if (OnDeviceRemoved != null)
            {
                try { OnDeviceRemoved(param, size, pContext); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Device Add Event Handler
        /// </summary>
        /// <param name="param">not use null</param>
        /// <param name="size">num of device handle</param>
        /// <param name="pContext">not use null</param>
        private void OnAddDeviceNotify(IntPtr param, uint size, IntPtr pContext)
        {
            if (OnDeviceAdded != null)
            {
                try { OnDeviceAdded(param, size, pContext); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Radio  On Event Handler
        /// </summary>
        /// <param name="param">not use null</param>
        /// <param name="size">num of device handle</param>
        /// <param name="pContext">not use null</param>
        private void OnRadioOnNotify(IntPtr param, uint size, IntPtr pContext)
        {
            if (OnRadioOn != null)
            {
                try { OnRadioOn(param, size, pContext); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Radio  Off Event Handler
        /// </summary>
        /// <param name="param">not use null</param>
        /// <param name="size">num of device handle</param>
        /// <param name="pContext">not use null</param>
        private void OnRadioOffNotify(IntPtr param, uint size, IntPtr pContext)
        {
            if (OnRadioOff != null)
            {
                try { OnRadioOff(param, size, pContext); }
                catch (Exception) { }
            }
        }
        #endregion

        #region Dispose 구현
        /// <summary>
        /// 리소스를 해제합니다.
        /// </summary>
        public void Dispose()
        {
            //Dispose를 호출했다는 것을 알림. 
            Dispose(true);
            //Dispose 호출하지 않았다 하더라도 해당 객체에 대해
            //GC가 Finalizer 호출 시키지 않게 함.
            System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Both the public Dispose and the finalizer come here, and the same native steps run
        /// whatever the value of disposing. From the finalizer this runs on the finalizer thread,
        /// while the delegate fields may already be unreachable.
        /// </summary>
        private void Dispose(bool disposing)
        {
            //중복 Dispose 예외 처리
            if (!this._dispose)
            {
                // Passing IntPtr.Zero as the callback replaces the registered pointer, so native
                // code stops calling into delegates that may become unreachable once this object
                // is gone.
                SafeNativeMethods.AppSvr_RegisterNotification(IntPtr.Zero, IntPtr.Zero);
                SafeNativeMethods.AppSvr_LoadedModuleRegisterNotification(IntPtr.Zero, IntPtr.Zero);
                SafeNativeMethods.AppSvr_RegisterDeviceUnavailableNotification(IntPtr.Zero, IntPtr.Zero);
                SafeNativeMethods.AppSvr_RegisterDeviceEnabledNotification(IntPtr.Zero, IntPtr.Zero);
                SafeNativeMethods.AppSvr_RegisterDeviceDisabledNotification(IntPtr.Zero, IntPtr.Zero);
                SafeNativeMethods.AppSvr_RegisterRemoveDeviceNotification(IntPtr.Zero, IntPtr.Zero);
                SafeNativeMethods.AppSvr_RegisterAddDeviceNotification(IntPtr.Zero, IntPtr.Zero);
                SafeNativeMethods.AppSvr_RegisterRadioOnNotification(IntPtr.Zero, IntPtr.Zero);
                SafeNativeMethods.AppSvr_RegisterRadioOffNotification(IntPtr.Zero, IntPtr.Zero);

                // Uninitialize runs only after the callbacks have been cleared, reversing the
                // constructor's order of initialize first, then register.
                SafeNativeMethods.AppSvr_Uninitilzie();
                // The flag is set last, so a second call to Dispose, or the finalizer running
                // after an explicit Dispose, skips the native calls entirely.
                this._dispose = true;
            }
        }
        #endregion

    }
}
