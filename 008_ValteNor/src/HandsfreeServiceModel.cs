/*
 * Wraps a HandsfreeClient as a bindable model that exposes its service status, signal level,
 * battery level, network operator and connection state. Each property reads the client live, with
 * no cached copy. The client's change events are turned into PropertyChanged for the matching
 * property name. The constructor subscribes to the client before asking it for battery, signal and
 * operator, so results reported through PropertyChanged reach the handler.
 */
using CommApiInterop.TelriRio;
using ValteNor.Infrastructure;

namespace ValteNor
{
    public class HandsfreeServiceModel : ObservableObject
    {
        private readonly HandsfreeClient _handsfreeClient = null;

        public HandsfreeServiceModel(HandsfreeClient handsfreeClient)
        {
            _handsfreeClient = handsfreeClient;
            _handsfreeClient.PropertyChanged += HandsfreeClient_PropertyChanged;
            _handsfreeClient.StatusChanged += HandsfreeClient_StatusChanged;
            _handsfreeClient.RetrieveBatteryLevel();
            _handsfreeClient.RetrieveSignalLevel();
            _handsfreeClient.RetrieveNetworkOperator();
        }

        /// <summary>
        /// Any status change is reported as IsAvailable, because that property reads the client's
        /// IsConnected.
        /// </summary>
        private void HandsfreeClient_StatusChanged(object sender, HandsfreeStatusChangedEventArgs e)
        {
            this.RaisePropertyChanged("IsAvailable");
        }

        /// <summary>
        /// Maps each client property to the name of the model property that exposes it. Properties
        /// not listed here raise nothing.
        /// </summary>
        private void HandsfreeClient_PropertyChanged(object sender, HandsfreePropertyChangedEventArgs e)
        {
            switch (e.Property)
            {
                case HandsfreeProperty.BatteryLevel:
                    this.RaisePropertyChanged("BatteryLevel");
                    break;
                case HandsfreeProperty.SignalLevel:
                    this.RaisePropertyChanged("SignalLevel");
                    break;
                case HandsfreeProperty.NetworkOperator:
                    this.RaisePropertyChanged("NetworkOperator");
                    break;
                case HandsfreeProperty.ServiceStatus:
                    this.RaisePropertyChanged("ServiceStatus");
                    break;
                default:
                    break;
            }
        }

        public HandsfreeServiceStatus ServiceStatus
        {
            get
            {
                return _handsfreeClient.ServiceStatus;
            }
        }

        /// <summary>
        /// 信号级别
        /// </summary>
        public int SignalLevel
        {
            get
            {
                return _handsfreeClient.SignalLevel;
            }
        }

        /// <summary>
        /// 电池级别
        /// </summary>
        public int BatteryLevel
        {
            get
            {
                return _handsfreeClient.BatteryLevel;
            }
        }

        /// <summary>
        /// 网络运营商
        /// </summary>
        public string NetworkOperator
        {
            get
            {
                return _handsfreeClient.NetworkOperator;
            }
        }

        public bool IsAvailable
        {
            get
            {
                return _handsfreeClient.IsConnected;
            }
        }
    }
}
