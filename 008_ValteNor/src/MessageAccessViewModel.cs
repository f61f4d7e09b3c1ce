/*
 * View model for one phone's window. It looks up the Bluetooth device by its advertised service
 * classes and creates only the matching message store, SIM store, phonebook, hands-free and serial
 * port clients. Each one goes into a private ObjectFactory together with a private event
 * aggregator. When the view is created, ImportMessageAccessFeatures builds one feature view per
 * available service and pairs each with a view model the factory resolves by naming convention;
 * the first imported view becomes selected. Closing flushes dirty SIM and phonebook stores and
 * holds the close until their callbacks finish. Dispose releases whatever clients remain.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Pritebex.Contacts;
using ValteNor.Infrastructure;
using ValteNor.Infrastructure.Events;
using ValteNor.Services;
using CommApiInterop;
using CommApiInterop.TelriRio;
using ValteNor.Communication;
using Microsoft.Win32;

namespace ValteNor
{
    public class MessageAccessViewModel : WindowViewModel, IDisposable
    {
        /// <summary>
        /// Bluetooth service class short UUIDs tested against the device: MAP message access
        /// server, SIM Access, PBAP server, hands-free audio gateway and serial port.
        /// </summary>
        private const int MAP_MAS_SERVICE_CLASS = 0x1132;
        private const int SIM_ACCESS_SERVICE_CLASS = 0x112D;
        private const int PBAP_PSE_SERVICE_CLASS = 0x112F;
        private const int HANDSFREE_AG_SERVICE_CLASS = 0x111F;
        private const int SPP_SERVICE_CLASS = 0x1101;

        /// <summary>
        /// Per-window factory. Each available proxy is registered in it before it creates
        /// PhoneAnswerViewModel and the feature view models.
        /// </summary>
        private readonly ObjectFactory _messageaccessFactory;
        /// <summary>
        /// A new aggregator for each window, registered in the factory. The
        /// ActivatePhoneFeatureEvent subscription at the end of the constructor listens on it.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private BluetoothDeviceInfo _deviceInfo;
        private MapStoreProxy _mapStoreProxy;
        private PhonebookProxy _phonebookProxy;
        private SimStoreProxy _simStoreProxy;
        private SppClient _sppClient;
        private HandsfreeClient _handsfreeClient;
        PhoneAnswerViewModel _phoneAnswerViewModel;
        private IList<object> _features = new List<object>();

        public MessageAccessViewModel(string device)
        {
            this._deviceInfo = CommApi.GetBluetoothDeviceInfo(device);

            this._messageaccessFactory = new ObjectFactory();
            this._eventAggregator = new EventAggregator();
            this._messageaccessFactory.Register<IEventAggregator>(this._eventAggregator);
            this._messageaccessFactory.Register<BluetoothDeviceInfo>(this._deviceInfo);

            if (this._deviceInfo.IsServiceSupported(MAP_MAS_SERVICE_CLASS))
            {
                this._mapStoreProxy = new MapStoreProxy(this._deviceInfo);
                this._messageaccessFactory.Register<MapStoreProxy>(this._mapStoreProxy);
            }

            if (this._deviceInfo.IsServiceSupported(SIM_ACCESS_SERVICE_CLASS))
            {
                this._simStoreProxy = new SimStoreProxy(this._deviceInfo);
                this._simStoreProxy.IsBusyChanged += IsBusyEventHandler;
                this._messageaccessFactory.Register<SimStoreProxy>(this._simStoreProxy);
                // Refresh starts only after IsBusyChanged is hooked, so busy changes from the
                // first load are forwarded.
                this._simStoreProxy.Refresh();
            }

            // The phonebook proxy is created when either PBAP or hands-free is offered, so a
            // hands-free-only phone still gets the call history feature.
            if (this._deviceInfo.IsServiceSupported(PBAP_PSE_SERVICE_CLASS)
                || this._deviceInfo.IsServiceSupported(HANDSFREE_AG_SERVICE_CLASS))
            {
                this._phonebookProxy = new PhonebookProxy(this._deviceInfo);
                this._phonebookProxy.IsBusyChanged += IsBusyEventHandler;
                this._messageaccessFactory.Register<PhonebookProxy>(this._phonebookProxy);
                this._phonebookProxy.Refresh();
            }

            if (this._deviceInfo.IsServiceSupported(HANDSFREE_AG_SERVICE_CLASS))
            {
                this._handsfreeClient = new HandsfreeClient(this._deviceInfo.Raw8Address);

                this._messageaccessFactory.Register<HandsfreeClient>(this._handsfreeClient);
                // Set through the property so that PropertyChanged is raised.
                this.HandsfreeStatus = new HandsfreeServiceModel(this._handsfreeClient);

                // Created after the hands-free client is registered, so the factory already holds
                // the client when it builds this view model.
                this._phoneAnswerViewModel = this._messageaccessFactory.Create<PhoneAnswerViewModel>();
            }

            if (this._deviceInfo.IsServiceSupported(SPP_SERVICE_CLASS))
            {
                // SppClient takes the address in the ToPlain6BluetoothAddress form rather than
                // Raw8Address.
                byte[] btAddress = CommApi.ToPlain6BluetoothAddress(this._deviceInfo.Raw8Address);
                this._sppClient = new SppClient(btAddress);
                this._messageaccessFactory.Register<SppClient>(this._sppClient);
            }

            // The SMS page publishes this event to switch this window to itself.
            this._eventAggregator.GetEvent<ActivatePhoneFeatureEvent>().Subscribe(ActivatePhoneFeature);
        }

        public string FullDeviceName
        {
            // Produces, for example, "MyPhone (address text)", with the address formatted by
            // CommApi.ToBloothAddress.
            get { return string.Format("{0} ({1})", this._deviceInfo.Name, CommApi.ToBloothAddress(this._deviceInfo.Raw8Address)); }
        }

        protected override void OnViewCreated()
        {
            base.OnViewCreated();
            // Features are imported only once the view exists. This throws
            // InvalidOperationException when the device offers none of them.
            this.ImportMessageAccessFeatures();

            var eventHandler = this.ViewCreated;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsBusyChanged;
        /// <summary>
        /// Re-raises busy changes from the SIM and phonebook proxies with this object as sender, so
        /// listeners re-read IsBusy.
        /// </summary>
        private void IsBusyEventHandler(object sender, EventArgs e)
        {
            var eventHandler = this.IsBusyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        public event EventHandler ViewClosed;

        public event EventHandler ViewCreated;

        /// <summary>
        /// True while either the SIM or the phonebook proxy is busy. The map proxy is not counted.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                if (this._simStoreProxy != null && this._simStoreProxy.IsBusy)
                {
                    return true;
                }

                if (this._phonebookProxy != null && this._phonebookProxy.IsBusy)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The device address text used to match ActivatePhoneFeature events to this window.
        /// </summary>
        private string FriendlyTarget
        {
            get { return CommApi.ToBloothAddress(this._deviceInfo.Raw8Address);}
        }

        private HandsfreeServiceModel _handsfreeStatus;
        public HandsfreeServiceModel HandsfreeStatus
        {
            get { return this._handsfreeStatus; }
            set
            {
                if (this._handsfreeStatus != value)
                {
                    this._handsfreeStatus = value;
                    this.RaisePropertyChanged("HandsfreeStatus");
                }
            }
        }
        public IList<object> Features
        {
            get { return this._features; }
            private set { if (this._features != value) { this._features = value; this.RaisePropertyChanged("Features"); } }
        }

        private object _selectedFeature;
        public object SelectedFeature
        {
            get { return this._selectedFeature; }
            set
            {
                if (this._selectedFeature != value)
                {
                    this._selectedFeature = value;
                    this.RaisePropertyChanged("SelectedFeature");
                }
            }
        }
        /// <summary>
        /// Reads the Name of the selected view. Setting it selects the feature whose Name matches
        /// exactly, and throws ArgumentException for null or for a name that no imported view has.
        /// </summary>
        public string SelectedFeatureName
        {
            get
            {
                var temp = this._selectedFeature as FrameworkElement;
                if (temp == null)
                {
                    return null;
                }

                return temp.Name;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentException("The feauture name is invalid");
                }

                foreach (FrameworkElement element in this.Features)
                {
                    if (element.Name == value)
                    {
                        this.SelectedFeature = element;
                        return;
                    }
                }

                throw new ArgumentException("No specified feauture is found.");
            }
        }

        /// <summary>
        /// Reads the SMSEnable value under LocalMachine. A missing key, a missing value or a
        /// non-int value throws inside the try, is logged, and leaves the default of 1. SMS
        /// therefore stays on unless the value is exactly 0.
        /// </summary>
        private int GetSMSEnableValue()
        {
            int smsEnable = 1;
            try
            {
                string registryPath = "SOFTWARE\\Pritebex\\VistaAddOn";
                string property = "SMSEnable";

                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey addOnKey = localMachine.OpenSubKey(registryPath);
                smsEnable = (int)addOnKey.GetValue(property);
                Logging.Info("the value of SMSEnable is {0}", smsEnable);
            }
            catch (Exception ex)
            {
                Logging.Warn("Despatcher Error : PhoneFeatureViewModel.GetSMSEnableValue : {0}.", ex.Message);
            }
            return smsEnable;
        }

        private void ImportMessageAccessFeatures()
        {
            // Import order sets the order of Features: inbox, contacts, dial, SMS, then call
            // history. Whichever comes first becomes selected.
            if (this._mapStoreProxy != null)
            {
                this.ImportFeatureSmartly<MessageInboxView>();
            }

            // Contacts depend on the advertised PBAP or SIM service rather than on a proxy field,
            // so a PBAP phone with no proxy still gets the view.
            if (this._deviceInfo.IsServiceSupported(PBAP_PSE_SERVICE_CLASS)
                || this._deviceInfo.IsServiceSupported(SIM_ACCESS_SERVICE_CLASS))
            {
                this.ImportFeatureSmartly<PhoneContactsView>();
            }

            if (this._handsfreeClient != null)
            {
                this.ImportFeatureSmartly<PhoneDialView>();
            }

            if(this._sppClient != null)
            {
                //to determine whether the service of SPP supports SMS by registry
                if (GetSMSEnableValue() != 0)
                {
                    this.ImportFeatureSmartly<PhoneShortMessageView>();
                }
            }

            if (this._phonebookProxy != null)
            {
                this.ImportFeatureSmartly<PhoneCallHistoryView>();
            }

            if (this.Features.Count == 0)
            {
                throw new InvalidOperationException("The bluetooth device doesn't support any phone or map feature.");
            }
        }

        /// <summary>
        /// Returns whether the view may close now. With both stores dirty, pending goes 1, 2, 3;
        /// the final decrement gives 2, so false is returned, and the second callback brings it to
        /// 0 and posts CloseView. With nothing dirty, pending goes from 1 to 0 and true is
        /// returned.
        /// </summary>
        protected override bool OnViewClosing()
        {
            // Disables the view so no input is accepted while the stores flush.
            this.View.IsEnabled = false;

            // A busy map proxy is left in place.
            if (this._mapStoreProxy != null && !this._mapStoreProxy.IsBusy)
            {
                this._mapStoreProxy.Dispose();
                this._mapStoreProxy = null;
            }

            // One count is held while the flushes are started; the callback runs on an arbitrary
            // thread, so the count changes atomically and the close is posted back to the view's
            // dispatcher.
            int pending = 1;
            AsyncUserCallback callback = delegate(object result, System.Exception error)
            {
                if (System.Threading.Interlocked.Decrement(ref pending) == 0)
                {
                    this.View.Dispatcher.BeginInvoke(new Action<object>(delegate(object state)
                    {
                        this.CloseView();
                    }), new object[] { null });
                }
            };

            // Only stores that are idle and dirty are flushed. The increment comes before Flush,
            // so a callback that completes at once cannot bring the count to zero early.
            if (this._simStoreProxy != null && !this._simStoreProxy.IsBusy && this._simStoreProxy.IsDirty)
            {
                System.Threading.Interlocked.Increment(ref pending);
                this._simStoreProxy.Flush(callback);
                // Clearing the field keeps Dispose(bool) from disposing this proxy a second time.
                this._simStoreProxy.Dispose();
                this._simStoreProxy = null;
            }

            if (this._phonebookProxy != null && !this._phonebookProxy.IsBusy && this._phonebookProxy.IsDirty)
            {
                System.Threading.Interlocked.Increment(ref pending);
                this._phonebookProxy.Flush(callback);
                this._phonebookProxy.Dispose();
                this._phonebookProxy = null;
            }

            // Closes now when no flush is still running; otherwise the last callback closes.
            return System.Threading.Interlocked.Decrement(ref pending) == 0;
        }

        protected override void OnViewClosed()
        {
            base.OnViewClosed();
            // Clearing the selection before the list keeps bindings from holding a removed view.
            this.SelectedFeature = null;
            this.Features.Clear();

            var eventHandler = this.ViewClosed;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Events aimed at another device's window are ignored by comparing addresses.
        /// </summary>
        private void ActivatePhoneFeature(ActivatePhoneFeatureEventArgs e)
        {
            if (e.Target == this.FriendlyTarget)
            {
                // Throws ArgumentException when the requested feature was not imported for this
                // device.
                this.SelectedFeatureName = e.Feature;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the clients still held. Proxies already nulled in OnViewClosing are skipped,
        /// and the answer view model is closed rather than disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._sppClient != null)
                {
                    this._sppClient.Dispose();
                    this._sppClient = null;
                }

                if (this._phonebookProxy != null)
                {
                    this._phonebookProxy.Dispose();
                    this._phonebookProxy = null;
                }

                if (this._simStoreProxy != null)
                {
                    this._simStoreProxy.Dispose();
                    this._simStoreProxy = null;
                }

                if (this._handsfreeClient != null)
                {
                    this._handsfreeClient.Dispose();
                    this._handsfreeClient = null;
                }

                if (this._phoneAnswerViewModel != null)
                {
                    this._phoneAnswerViewModel.CloseView();
                    this._phoneAnswerViewModel = null;
                }
            }
        }
        /// <summary>
        /// Creates view T through its parameterless constructor and finds its view model by
        /// appending Model to the view's full type name in the same assembly, so N.PhoneDialView
        /// maps to N.PhoneDialViewModel. The factory creates that type and sets it as DataContext.
        /// When no such type exists, the view is still added and only a warning is logged.
        /// </summary>
        private void ImportFeatureSmartly<T>() where T : System.Windows.Controls.Control
        {
            Type featureType = typeof(T);
            var feature = Activator.CreateInstance<T>();

            string viewModelTypeName = featureType.FullName + "Model";
            Type viewModelType = featureType.Assembly.GetType(viewModelTypeName);

            if (viewModelType != null)
            {
                object viewModel = this._messageaccessFactory.Create(viewModelType);
                feature.DataContext = viewModel;
            }
            else
            {
                Logging.Warn("The view model for {0} is not found!", feature);
            }
            this.Features.Add(feature);

            // Only the first imported feature becomes selected; later imports leave the selection
            // as it is.
            if (this.SelectedFeature == null)
            {
                this.SelectedFeature = feature;
            }
        }
    }
}
