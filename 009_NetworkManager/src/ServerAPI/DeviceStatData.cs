using System;
using System.Collections.Generic;

namespace NetworkManager.ServerAPI
{
    /// <summary>
    /// What a device stat callback receives: the stat object the handler built (for example a
    /// Handlers.DeviceStatAddressIPV4).
    /// </summary>
    public class DeviceStatArgs : EventArgs
    {
        public DeviceStatArgs(object _kData)
        {
            Data = _kData;
        }

        public object Data { get; }
    }

    /// <summary>
    /// The latest value of one stat of one device and the callbacks registered for it. The
    /// callbacks run from PerformCallback, on the GUI tick.
    /// </summary>
    public class DeviceStatData
    {
        public ulong m_uDeviceId;
        public DeviceData m_eStat;
        public object m_kStatData;

        private readonly List<DeviceStatHandler> m_kCallbacks = new List<DeviceStatHandler>();

        public DeviceStatData(ulong _uDeviceId, DeviceData _eStat)
        {
            m_uDeviceId = _uDeviceId;
            m_eStat = _eStat;
        }

        public void AddCallback(DeviceStatHandler _kCallback)
        {
            lock (m_kCallbacks)
            {
                m_kCallbacks.Add(_kCallback);
            }
        }

        public void RemoveCallback(DeviceStatHandler _kCallback)
        {
            lock (m_kCallbacks)
            {
                m_kCallbacks.Remove(_kCallback);
            }
        }

        public void PerformCallback()
        {
            DeviceStatHandler[] kCallbacks;
            lock (m_kCallbacks)
            {
                kCallbacks = m_kCallbacks.ToArray();
            }
            DeviceStatArgs kArgs = new DeviceStatArgs(m_kStatData);
            foreach (DeviceStatHandler kCallback in kCallbacks)
            {
                kCallback(kArgs);
            }
        }
    }
}
