/*
 * Builds the view model for one phone window. The constructor checks which Bluetooth services the
 * device supports, creates a client or proxy for each one, and registers them with an object
 * factory along with a private event aggregator. When the view is created, each available feature
 * becomes a control, paired with a view model that is found by naming convention and built through
 * that factory. Busy changes from the SIM and phonebook proxies are passed on as IsBusyChanged,
 * and activation events on the aggregator change the selected feature by name. On closing, dirty
 * proxies are flushed and the window closes only after every flush has called back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ValteNor.Infrastructure;
using ValteNor.Infrastructure.Events;
using ValteNor.Services;
using CommApiInterop;
using CommApiInterop.TelriRio;
using ValteNor.Communication;
using Microsoft.Win32;

namespace ValteNor
{
    public class PhoneFeatureViewModel : WindowViewModel, IDisposable
    {
        /// <summary>
        /// All registrations happen in the constructor, so they come before every Create call on
        /// this factory, including the calls made from ImportFeatureSmartly.
        /// </summary>
        private readonly ObjectFactory _featureFactory;
        /// <summary>
        /// A separate aggregator for each window. It is registered in the factory, and this class
        /// subscribes to ActivatePhoneFeatureEvent on it.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        private BluetoothDeviceInfo _deviceInfo;
        private PhonebookProxy _phonebookProxy;
        /// <summary>
        /// Each client field stays null when the device lacks the matching service. IsBusy,
        /// ImportPhoneFeatures, OnViewClosing and Dispose all check for null before using them.
        /// </summary>
        private SimStoreProxy _simStoreProxy;
        private SppClient _sppClient;
        private HandsfreeClient _handsfreeClient;

        private PhoneAnswerViewModel _phoneAnswerViewModel;

        public event EventHandler IsBusyChanged;
        public event EventHandler ViewClosed;
        public event EventHandler ViewCreated;

        private IList<object> _features = new List<object>(); // Features.
        private object _selectedFeature;
        private HandsfreeServiceModel _handsfreeStatus = null;


        public PhoneFeatureViewModel(string device)
        {
            _deviceInfo = CommApi.GetBluetoothDeviceInfo(device);
            _featureFactory = new ObjectFactory();
            _eventAggregator = new EventAggregator();
            _featureFactory.Register<IEventAggregator>(_eventAggregator);
            _featureFactory.Register<BluetoothDeviceInfo>(_deviceInfo);
            // The SIM store proxy starts refreshing straight away, and its busy notifications are
            // forwarded through IsBusyEventHandler.
            if (_deviceInfo.IsServiceSupported(Service.SimStore))
            {
                _simStoreProxy = new SimStoreProxy(_deviceInfo);
                _simStoreProxy.IsBusyChanged += IsBusyEventHandler;

                _featureFactory.Register<SimStoreProxy>(_simStoreProxy);
                _simStoreProxy.Refresh();
            }
            // The phonebook proxy is also created for devices that only support handsfree. That is
            // what gives those devices the call history feature in ImportPhoneFeatures, even
            // without phonebook access.
            if (_deviceInfo.IsServiceSupported(Service.PhonebookAccess) ||
                _deviceInfo.IsServiceSupported(Service.Handsfree))
            {
                _phonebookProxy = new PhonebookProxy(_deviceInfo);
                _phonebookProxy.IsBusyChanged += IsBusyEventHandler;

                _featureFactory.Register<PhonebookProxy>(_phonebookProxy);
                _phonebookProxy.Refresh();
            }

            if (_deviceInfo.IsServiceSupported(Service.Handsfree))
            {
                _handsfreeClient = new HandsfreeClient(_deviceInfo.Raw8Address);
                _featureFactory.Register<HandsfreeClient>(_handsfreeClient);
                // Going through the property rather than the field raises PropertyChanged for any
                // bindings.
                HandsfreeStatus = new HandsfreeServiceModel(_handsfreeClient);
                // It's a hack, force HandsfreeClient to query current handsfree connection status 
                // And query for contact name, phone number and picture
                _phoneAnswerViewModel = _featureFactory.Create<PhoneAnswerViewModel>();
            }

            if (_deviceInfo.IsServiceSupported(Service.PhoneMessaging))
            {
                // SppClient takes the six-byte form of the address, converted here from the
                // eight-byte raw form that HandsfreeClient receives directly.
                byte[] addr = CommApi.ToPlain6BluetoothAddress(_deviceInfo.Raw8Address);
                _sppClient = new SppClient(addr);
                _featureFactory.Register<SppClient>(_sppClient);
            }

            // Activation requests published on this window's aggregator are handled by
            // ActivatePhoneFeature, which filters them by device address.
            _eventAggregator.GetEvent<ActivatePhoneFeatureEvent>().Subscribe(ActivatePhoneFeature);
        }


        /// <summary>
        /// Gets full device name that mixed with friendly name and "friendly" bluetooth address.
        /// </summary>
        public string FullDeviceName { get { return string.Format("{0} ({1})", _deviceInfo.Name, CommApi.ToBloothAddress(_deviceInfo.Raw8Address)); } }

        protected override void OnViewCreated()
        {
            base.OnViewCreated();
            // Features are imported here, not in the constructor. If the device supports no
            // feature, the exception from ImportPhoneFeatures propagates and ViewCreated is not
            // raised.
            ImportPhoneFeatures();
            if (ViewCreated != null)
            {
                ViewCreated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Passes on the proxy's notification with this view model as the sender, so listeners
        /// re-read the combined IsBusy value.
        /// </summary>
        private void IsBusyEventHandler(object sender, EventArgs e)
        {
            var handler = IsBusyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// True while either proxy is busy. False when both are idle or were never created.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                if (_simStoreProxy != null && _simStoreProxy.IsBusy)
                    return true;    // busy
                if (_phonebookProxy != null && _phonebookProxy.IsBusy)
                    return true;    // busy
                return false;       // not busy
            }
        }

        /// <summary>
        /// Compared with ActivatePhoneFeatureEventArgs.Target to decide whether an activation event
        /// is meant for this device.
        /// </summary>
        private string FriendlyTarget
        {
            get { return CommApi.ToBloothAddress(_deviceInfo.Raw8Address); }
        }

        public HandsfreeServiceModel HandsfreeStatus
        {
            get { return _handsfreeStatus; }
            set
            {
                if (_handsfreeStatus != value)
                {
                    _handsfreeStatus = value;
                    RaisePropertyChanged("HandsfreeStatus");
                }
            }
        }

        public IList<object> Features { get { return _features; } private set { if (_features != value) { _features = value; RaisePropertyChanged("Features"); } } }

        public object SelectedFeature { get { return _selectedFeature; } set { if (_selectedFeature != value) { _selectedFeature = value; RaisePropertyChanged("SelectedFeature"); } } }
        /// <summary>
        /// The getter returns null when nothing is selected. The setter scans Features in order,
        /// casting each item to FrameworkElement, and selects the first control whose Name matches.
        /// A null or unmatched name throws ArgumentException.
        /// </summary>
        public string SelectedFeatureName
        {
            get
            {
                var feature = _selectedFeature as FrameworkElement;
                return feature == null ? null : feature.Name;
            }
            set
            {
                if (value == null)
                    throw new ArgumentException("The feauture name is invalid");

                foreach (FrameworkElement feature in Features)
                {
                    if (feature.Name == value)
                    {
                        SelectedFeature = feature;
                        return;
                    }
                }

                throw new ArgumentException("No specified feauture is found.");
            }
        }

        #region Utility Methods
        /// <summary>
        /// Starts at 1 so SMS stays enabled when the read fails. A missing key makes OpenSubKey
        /// return null, and the next call then throws, as does a cast from a value that is missing
        /// or not an int. That exception is logged and swallowed, and 1 is returned.
        /// </summary>
        private int GetSMSEnableValue()
        {
            int nVal = 1;
            try
            {
                string path = @"SOFTWARE\Pritebex\VistaAddOn";
                string name = @"SMSEnable";
                RegistryKey RegKeyLocalMachine = Registry.LocalMachine;
                RegistryKey RegKeySoftwareEntry = RegKeyLocalMachine.OpenSubKey(path);
                nVal = (int)RegKeySoftwareEntry.GetValue(name);

                Logging.Info("the value of SMSEnable is {0}", nVal);
            }
            catch (Exception ex)
            {
                Logging.Warn("Despatcher Error : PhoneFeatureViewModel.GetSMSEnableValue : {0}.", ex.Message);
            }
            return nVal;
        }
        #endregion
        /// <summary>
        /// The order of these calls sets the order of Features, and the first feature imported
        /// becomes selected. For example, a device with only handsfree gets the dial view and then
        /// call history, with the dial view selected.
        /// </summary>
        private void ImportPhoneFeatures()
        {
            if (_deviceInfo.IsServiceSupported(Service.PhonebookAccess) || _deviceInfo.IsServiceSupported(Service.SimStore))
                ImportFeatureSmartly<PhoneContactsView>();

            if (_handsfreeClient != null)
                ImportFeatureSmartly<PhoneDialView>();

            if (_sppClient != null && GetSMSEnableValue() != 0)
                ImportFeatureSmartly<PhoneShortMessageView>();

            if (_phonebookProxy != null)
                ImportFeatureSmartly<PhoneCallHistoryView>();

            // Reached when none of the conditions above held.
            if (Features.Count == 0)
                throw new InvalidOperationException("The bluetooth device doesn't suppot any phone features.");
        }

        /// <summary>
        /// Returning false keeps the window open, and the last flush callback closes it later.
        /// Example with both proxies dirty: pending goes from 1 to 2 to 3, the final decrement
        /// brings it to 2, and the second of the two callbacks brings it to zero and closes the
        /// view.
        /// </summary>
        protected override bool OnViewClosing()
        {
            View.IsEnabled = false; // disable window.
            // One count is held while the flushes are started, so a flush that reports back at
            // once cannot reach zero before the other has started; callbacks may come from two
            // threads, so the count changes atomically.
            int pending = 1;

            AsyncUserCallback callback = (result, error) => // defines callback to close the view after flushing.
            {
                if (System.Threading.Interlocked.Decrement(ref pending) == 0) // update pending.
                {
                    // The callbacks may run off the UI thread, so CloseView is queued on the
                    // view's dispatcher.
                    View.Dispatcher.BeginInvoke((Action<object>)(state => CloseView()), new object[] { null });
                }
            };

            // A proxy that is busy or clean is not flushed. A flushed proxy is disposed and its
            // field cleared, so the later Dispose does not release it again.
            if (_simStoreProxy != null && !_simStoreProxy.IsBusy && _simStoreProxy.IsDirty)
            {
                System.Threading.Interlocked.Increment(ref pending);
                _simStoreProxy.Flush(callback);
                _simStoreProxy.Dispose();
                _simStoreProxy = null;
            }

            if (_phonebookProxy != null && !_phonebookProxy.IsBusy && _phonebookProxy.IsDirty)
            {
                System.Threading.Interlocked.Increment(ref pending);
                _phonebookProxy.Flush(callback);
                _phonebookProxy.Dispose();
                _phonebookProxy = null;
            }

            // Nothing was flushed, or every flush has already reported back, so the window may
            // close immediately.
            return System.Threading.Interlocked.Decrement(ref pending) == 0; // Skip because nothing to flush.
        }

        protected override void OnViewClosed()
        {
            base.OnViewClosed();

            // The selection is cleared before the list is emptied, so bindings never point at a
            // control that has been removed.
            SelectedFeature = null;
            Features.Clear();

            if (ViewClosed != null)
            {
                ViewClosed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Events for other devices are ignored. A feature name that matches no control makes the
        /// SelectedFeatureName setter throw ArgumentException inside this handler.
        /// </summary>
        private void ActivatePhoneFeature(ActivatePhoneFeatureEventArgs e)
        {
            if (e.Target == FriendlyTarget)
            {
                SelectedFeatureName = e.Feature;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed clients are released here. Each field is set to null afterwards, so a
        /// second Dispose call does nothing. The answer view model is closed rather than disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_sppClient != null)
                {
                    _sppClient.Dispose();
                    _sppClient = null;
                }
                if (_phonebookProxy != null)
                {
                    _phonebookProxy.Dispose();
                    _phonebookProxy = null;
                }
                if (_simStoreProxy != null)
                {
                    _simStoreProxy.Dispose();
                    _simStoreProxy = null;
                }
                if (_handsfreeClient != null)
                {
                    _handsfreeClient.Dispose();
                    _handsfreeClient = null;
                }
                if (_phoneAnswerViewModel != null)
                {
                    _phoneAnswerViewModel.CloseView();
                    _phoneAnswerViewModel = null;
                }
            }
        }
        /// <summary>
        /// Finds the view model by convention: the view's full type name with "Model" appended,
        /// looked up in the same assembly. For example, X.PhoneDialView pairs with
        /// X.PhoneDialViewModel. If no such type exists, a warning is logged and the control is
        /// still added, with no DataContext set here.
        /// </summary>
        private void ImportFeatureSmartly<T>() where T : Control
        {
            Type type = typeof(T);
            T viewInstance = Activator.CreateInstance<T>();

            string modelName = type.FullName + "Model";
            var modelType = type.Assembly.GetType(modelName);
            if (modelType != null)
            {
                var viewModel = _featureFactory.Create(modelType);
                viewInstance.DataContext = viewModel;
            }
            else
            {
                Logging.Warn("The view model for {0} is not found!", viewInstance );
            }

            Features.Add(viewInstance);

            if (SelectedFeature == null)
                SelectedFeature = viewInstance;
        }
    }
}
