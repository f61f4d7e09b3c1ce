/*
 * Declares two observable list types: PhoneCallRecordCollection holds PhoneCallRecord items and
 * MapMsgListCollection holds MapMsgListElement items. Neither adds behaviour, so both raise
 * ObservableCollection change notifications as items are added or removed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using Application = Microsoft.Office.Interop.Excel.Application;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Data.OleDb;
using System.Resources;


using ValteNor.Tasks;
using ValteNor.Infrastructure;

using MenuItem = System.Windows.Controls.MenuItem;
using TextBox = System.Windows.Controls.TextBox;
using RadioButton = System.Windows.Controls.RadioButton;
using Window = System.Windows.Window;

using CommApiInterop;
using ValteNor.Infrastructure.Events;
using CommApiInterop.TelriRio;
using Microsoft.Win32;
using Pritebex.Contacts;

namespace ValteNor
{
    /// <summary>
    /// Public, with an explicit parameterless constructor, so it can be created by type name.
    /// </summary>
    public class PhoneCallRecordCollection : ObservableCollection<PhoneCallRecord>
    {
        public PhoneCallRecordCollection()
        {
        }
    }
    /// <summary>
    /// Internal, unlike the call record collection, so only this assembly can use it.
    /// </summary>
    class MapMsgListCollection : ObservableCollection<MapMsgListElement>
    {
    }
}
