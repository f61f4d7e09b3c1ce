/*
 * Observable list of MapNodeItem that raises change notifications for bound views.
 */
using System.Collections.ObjectModel;

namespace ValteNor
{
    public class MapFolderCollection : ObservableCollection<MapNodeItem>
    {
    }
}
