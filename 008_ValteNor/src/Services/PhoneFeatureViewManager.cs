/*
 * Keeps one PhoneFeatureViewModel per device string, creating it on first open and reusing it
 * afterwards. Views open either through Open or when the handsfree listener raises its Open event,
 * whose raw address is converted to the same string key. Each model reports busy and view-closed
 * changes back here, and once it is neither busy nor showing a view it is removed and disposed.
 * One lock guards the dictionary for lookup, creation, removal and snapshots.
 */
using System;
using System.Collections.Generic;

using CommApiInterop;
using CommApiInterop.TelriRio;

namespace ValteNor.Services
{
    public class PhoneFeatureViewManager
    {
        private readonly HandsfreeListener _handsfreeListener;
        private readonly IDictionary<string, PhoneFeatureViewModel> _phonefeatureViewModels =
            new Dictionary<string, PhoneFeatureViewModel>();

        private object _lock = new object();

        public PhoneFeatureViewManager()
        {
            _handsfreeListener = new HandsfreeListener();
            _handsfreeListener.Open += HandsfreeListener_Open;
        }

        public PhoneFeatureViewModel Open(string device)
        {
            var viewModel = this.GetPhonefeatureViewModel(device);

            viewModel.ShowView();

            return viewModel;
        }

        private PhoneFeatureViewModel GetPhonefeatureViewModel(string device)
        {
            PhoneFeatureViewModel viewModel = null;

            lock (_lock)
            {
                // Lookup, creation and insertion happen under one lock, so two callers opening the
                // same device get the same model.
                if (!_phonefeatureViewModels.TryGetValue(device, out viewModel))
                {
                    viewModel = new PhoneFeatureViewModel(device);
                    // Both events lead to the same check, so a model is dropped only when both
                    // conditions hold, whichever changed last.
                    viewModel.IsBusyChanged += OnModelStatusChanged;
                    viewModel.ViewClosed += OnModelStatusChanged;
                    _phonefeatureViewModels[device] = viewModel;
                }
            }
            return viewModel;
        }

        public bool ClosePhoneFeatureView(string device)
        {
            lock (_lock)
            {
                PhoneFeatureViewModel viewModel = null;
                if (_phonefeatureViewModels.TryGetValue(device, out viewModel))
                {
                    viewModel.CloseView();
                    // Returns true whenever a model exists for the device, whether or not its view
                    // was open.
                    return true;
                }
            }

            return false;
        }

        private void OnModelStatusChanged(object sender, EventArgs e)
        {
            var viewModel = sender as PhoneFeatureViewModel;

            lock (_lock)
            {

                if (!viewModel.IsBusy && viewModel.View == null)
                {
                    foreach (var model in _phonefeatureViewModels)
                    {
                        // The sender is the model, not its key, so the dictionary is scanned by
                        // value; breaking right after Remove stops the enumeration before it
                        // touches the modified dictionary.
                        if (model.Value == viewModel)
                        {
                            _phonefeatureViewModels.Remove(model.Key);
                            viewModel.Dispose();
                            break;
                        }
                    }
                }
            }
        }

        private void HandsfreeListener_Open(object sender, HandsfreeOpenEventArgs e)
        {
            // Turns the raw address into the string key form used by Open and the dictionary.
            var device = CommApi.ToBloothAddress(e.Raw8BluetoothAddress);

            this.Open(device);
        }


        /// <summary>
        /// Iterates over a copy taken under the lock, since a model whose view closes is removed.
        /// </summary>
        public void CloseAll()
        {
            List<PhoneFeatureViewModel> models;
            lock (_lock)
            {
                models = new List<PhoneFeatureViewModel>(_phonefeatureViewModels.Values);
            }
            foreach ( var phoneFeatureViewModel in models )
            {
                phoneFeatureViewModel.CloseView();
            }
        }
    }
}
