using CommApiInterop;
using System.Collections.Generic;
using CommApiInterop.TelriRio;
using System;

namespace ValteNor.Services
{
	/// <summary>
	/// Keeps one message access view model per device address and disposes it once it is idle and
	/// its view is closed.
	/// </summary>
	public class MessageAccessViewManager
	{
		#region Fields (3)

		private readonly HandsfreeListener _handsfreeListener;
		private readonly IDictionary<string, MessageAccessViewModel> _messageaccessViewModels =
			new Dictionary<string, MessageAccessViewModel>();
		private object _lock = new object();

		#endregion Fields

		#region Constructors (1)

		public MessageAccessViewManager()
		{
			_handsfreeListener = new HandsfreeListener();
			_handsfreeListener.Open += HandsfreeListener_Open;
		}

		#endregion Constructors

		#region Methods (6)

		// Public Methods (3) 

		public MessageAccessViewModel Open(string device)
		{
			// Reuses the existing model for the device, so a second Open shows the same view.
			MessageAccessViewModel model = GetMessageAccessViewModel(device);
			model.ShowView();
			return model;
		}

		public bool CloseMessageAccessView(string device)
		{
			MessageAccessViewModel model;
			lock (_lock)
			{
				model = null;
				if (_messageaccessViewModels.TryGetValue(device, out model))
				{
					model.CloseView();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Iterates over a copy taken under the lock, since OnModelStatusChanged removes a model
		/// whose view closes.
		/// </summary>
		public void CloseAll()
		{
			List<MessageAccessViewModel> models;
			lock (_lock)
			{
				models = new List<MessageAccessViewModel>(_messageaccessViewModels.Values);
			}
			foreach (MessageAccessViewModel currModel in models)
			{
				currModel.CloseView();
			}
		}

		// Private Methods (3) 

		private MessageAccessViewModel GetMessageAccessViewModel(string device)
		{
			MessageAccessViewModel model = null;
			lock (_lock)
			{
				if (!_messageaccessViewModels.TryGetValue(device, out model))
				{
					model = new MessageAccessViewModel(device);
					model.IsBusyChanged += OnModelStatusChanged;
					model.ViewClosed += OnModelStatusChanged;
					_messageaccessViewModels[device] = model;
				}
			}
			return model;
		}

		/// <summary>
		/// Runs for both busy and close changes, so a model is removed only when both conditions
		/// hold, whichever happens last.
		/// </summary>
		private void OnModelStatusChanged(object sender, EventArgs e)
		{
			MessageAccessViewModel model = sender as MessageAccessViewModel;
			lock (_lock)
			{
				//Whether a message access view model is no longer busy and
				//whether the associated message access view has been closed
				if (!model.IsBusy && model.View == null)
				{
					foreach (var currModel in _messageaccessViewModels)
					{
						if (currModel.Value == model)
						{
							// Breaking right after Remove avoids continuing an enumeration of a
							// modified dictionary.
							_messageaccessViewModels.Remove(currModel.Key);
							model.Dispose();
							break;
						}
					}
				}
			}
		}

		private void HandsfreeListener_Open(object sender, HandsfreeOpenEventArgs e)
		{
			string blueToothAddress = CommApi.ToBloothAddress(e.Raw8BluetoothAddress);
			var info = CommApi.GetBluetoothDeviceInfo(blueToothAddress);
			//Open map view automatically if the bluetooth device support MAP and the setting has enabled
			if (info.IsServiceSupported(4402)//Map service
				&& Commands.DialPhoneCommand.GetEnableMAPValue() != 0)
			{
				Open(blueToothAddress);
			}
		}

		#endregion Methods
	}
}
