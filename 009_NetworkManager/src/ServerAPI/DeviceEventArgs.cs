using System;

namespace NetworkManager.ServerAPI
{
    /// <summary>
    /// A device the service reports, as the tiles and pages keep it.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(ulong _uDeviceId, DeviceType _eType, string _sName)
        {
            DeviceId = _uDeviceId;
            Type = _eType;
            Name = _sName;
        }

        public ulong DeviceId { get; }
        public DeviceType Type { get; }
        public string Name { get; }
    }

    /// <summary>
    /// A device found or lost by the service.
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        private readonly DeviceInfo m_kInfo;

        public DeviceEventArgs(DeviceEventType _eEvent, ulong _uDeviceId, DeviceType _eType, string _sName)
        {
            EventType = _eEvent;
            m_kInfo = new DeviceInfo(_uDeviceId, _eType, _sName);
        }

        public DeviceEventType EventType { get; }
        public ulong DeviceId { get { return m_kInfo.DeviceId; } }
        public DeviceType Type { get { return m_kInfo.Type; } }
        public string Name { get { return m_kInfo.Name; } }

        public DeviceInfo GetInfo()
        {
            return m_kInfo;
        }
    }
}
