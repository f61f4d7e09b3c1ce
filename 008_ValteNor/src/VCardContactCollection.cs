/*
 * Observable list of VCardContact that raises change notifications on add and remove.
 */
using Pritebex.Contacts;
using System.Collections.ObjectModel;
namespace ValteNor
{
    public class VCardContactCollection : ObservableCollection<VCardContact>
    {
    }
}
