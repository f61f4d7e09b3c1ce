/*
 * Links a single process-wide event sink to the native wireless API layer. NativeWifi keeps static
 * state under one mutex: a lazily opened wlanapi client handle, a growable list of adapter
 * interfaces and at most one registered DCAdaptersManager. NativeWifi.RaiseDCEvent passes each
 * event to the adapters whose GUID matches and, for event codes above 400, to the manager, which
 * raises BroadcastEvent to its subscribers. A manager built with the parameterless constructor
 * claims the sink slot and gives it back on Dispose.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;
using Pritebex.DCWlan;

namespace Pritebex.DCWlan
{
  public partial class DCAdaptersManager : System.ComponentModel.Component
  {
    private System.ComponentModel.Container components;
    /// <summary>
    /// Throws DCException if another manager already holds the sink slot. The finally block then
    /// disposes the half-built component through the base class, which bypasses this class's
    /// Dispose override and so does not try to unregister.
    /// </summary>
    public DCAdaptersManager()
    {
      bool registered = false;
      try
      {
        this.InitializeComponent();
        this.RegisterForWlanEvents();
        registered = true;
      }
      finally
      { 
        if (!registered)
        {
          base.Dispose(true);
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          // Clears the slot only when this instance holds it, so disposing a second manager leaves
          // the first one registered.
          NativeWifi.UnregisterWlanEvents(this);
          this.DisposeComponents();
        }
        finally
        {
          base.Dispose(true);
        }
      }
      else
      {
        base.Dispose(false);
      }
    }

    void DisposeComponents()
    {
        System.ComponentModel.Container container = components;
        if (container != null)
        {
            container.Dispose();
        }
    }

    /// <summary>
    /// Adds itself to the container but never registers for WLAN events, so a manager built this
    /// way receives no BroadcastEvent from NativeWifi.
    /// </summary>
    public DCAdaptersManager(System.ComponentModel.IContainer container)
    {
        bool added = false;
        try
        {
            container.Add(this);
            this.InitializeComponent();
            added = true;
        }
        finally
        {
          if (!added)
          {
            base.Dispose(true);
          }
        }
    }

    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
    }

    private void RegisterForWlanEvents()
    {
        if (!NativeWifi.RegisterWlanEvents(this))
        {
            throw new DCException("Cannot regist for events, manager already exists!");
        }
    }

    public void RaiseDCEvent(Guid interfaceGuid, DCEventType type, String description)
        {
            DCEventArgs args = new DCEventArgs(type, description);
            this.OnBroadcastEvent(this, args);

        }
    public event DCEventHandler BroadcastEvent;
    /// <summary>
    /// Each read calls FindAllSupportedAdapters again; nothing is cached here.
    /// </summary>
    public DCAdapter[] m_adapters
    {
        get
        {
            return FindAllSupportedAdapters();
        }
    }

    protected void OnBroadcastEvent(object sender, DCEventArgs e)
    {
        // Copying the delegate first means an unsubscribe on another thread between the null check
        // and the call cannot cause a null reference.
        DCEventHandler handler = this.BroadcastEvent;
        if (handler != null)
        {
          handler(sender, e);
        }
    }
  }
}

internal class NativeWifi : IDisposable
{
   private static unsafe void* m_hWlanClient;
   private static uint m_numOfAdapters;
   private static Mutex m_mut;
   private static DCWlanVInterface[] m_adapters;
   private static DCAdaptersManager m_manager;

   static unsafe NativeWifi()
   {
     m_hWlanClient = null;
     m_numOfAdapters = 0;
     m_adapters = new DCWlanVInterface[5];
     m_mut = new Mutex();
   }

   [DllImport("wlanapi.dll")]
   private static extern unsafe uint WlanOpenHandle(uint dwClientVersion, void* pReserved, uint* pdwNegotiatedVersion, void** phClientHandle);

   [DllImport("wlanapi.dll")]
   private static extern unsafe uint WlanCloseHandle(void* hClientHandle, void* pReserved);

   private unsafe void CloseWlanHandle()
   {
     if (m_hWlanClient != null)
     {
       WlanCloseHandle(m_hWlanClient, null);
     }
     // The field is cleared even when it was already null, so a later GetWlanHandle call opens a
     // new handle instead of handing out a closed one.
     m_hWlanClient = null;
   }

   public static unsafe void* GetWlanHandle()
   {
     void* handle;
     uint negotiatedVersion;
     // Opens the handle only on first use, asking for client version 2, where a zero return means
     // success. Later calls reuse the stored handle, and a failed open throws DCException.
     if (m_hWlanClient == null && WlanOpenHandle(2, null, &negotiatedVersion, &handle) == 0)
     {
       m_hWlanClient = handle;
     }
     if (m_hWlanClient != null)
     {
       return m_hWlanClient;
     }
     else
     {
       throw new DCException("Cannot init wlanapi handle.");
     }
   }
   
   public static void RegisterAdapterEvents(DCWlanVInterface adapter)
   {
     m_mut.WaitOne();
     // Grows the array by 5 slots when full: with 5 adapters registered, the sixth triggers a
     // resize to 10.
     if (m_adapters.Length <= (int)m_numOfAdapters)
     {
       Array.Resize(ref m_adapters,m_adapters.Length+5);
     }
     m_adapters[(int)m_numOfAdapters] = adapter;
     m_numOfAdapters = m_numOfAdapters+1;
     m_mut.ReleaseMutex();
   }

   public static bool RegisterWlanEvents(DCAdaptersManager manager)
   {
     bool returnValue = false;
     m_mut.WaitOne();
     if (m_manager == null)
     {
       m_manager = manager;
       returnValue = true;
     }
     m_mut.ReleaseMutex();
     return returnValue;
   }

   public static void UnregisterWlanEvents(DCAdaptersManager manager)
   {
     m_mut.WaitOne();
     if (m_manager == manager)
     {
       m_manager = null;
     }
     m_mut.ReleaseMutex();
   }

   public static void RaiseDCEvent(Guid intf, DCEventType e, String desc)
   {         
     DCEventArgs args = new DCEventArgs(e, desc);
     m_mut.WaitOne();
     for (uint i = 0;i<m_numOfAdapters;i++)
     {
       if (m_adapters[(int)i].dcAdapterGuid == intf)
       {
         // Auto-scan failure events are not passed to adapters in host mode; all other matching
         // events are.
         if (!(m_adapters[(int)i].mode == DCMode.DC_Host && e == DCEventType.DC_Event_Auto_Scan_Fail))
         {
           m_adapters[(int)i].RaiseDCEvent(e, desc);
         }
       }
     }
     if (m_manager != null)
     {
       // Only codes above 400 reach the manager. Handlers run while the mutex is held; the owning
       // thread may re-enter because Mutex is recursive, but other threads calling into NativeWifi
       // wait until the handlers return.
       if ((int)e > 400)
       {
         m_manager.RaiseDCEvent(intf, e, desc);
       }
     }
     m_mut.ReleaseMutex();
   }

   protected virtual unsafe void Dispose(bool disposing)
   {
     if (disposing)
     {
       // The handle is static, so disposing any instance closes it for every caller.
       this.CloseWlanHandle();
     }
   }
   
   public void Dispose()
   {
     Dispose(true);
     System.GC.SuppressFinalize(this);
   }
}
