/*
 * Removes items from a list later on the WPF application dispatcher, with one queued call per item
 * at ApplicationIdle priority.
 */
using System;
using System.Collections;
using ValteNor.Infrastructure;
using ValteNor.Services;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows;

namespace ValteNor.Tasks
{
    public class ScheduleRemovingCollectionItemsTask : UserTask<object>
    {
        public ScheduleRemovingCollectionItemsTask(IList collection, IEnumerable items)
        {
            this.Collection = collection;
            this.Items = items;
        }

        public IList Collection { get; private set; }
        public IEnumerable Items { get; private set; }

        /// <summary>
        /// Items is copied first, so its enumeration is finished before any removal runs. The
        /// removals are then queued and null is returned at once, without waiting. Each failing
        /// removal is logged as a warning and does not stop the others.
        /// </summary>
        public override object Execute()
        {
            var list = new List<object>();
            foreach (var item in Items)
                list.Add(item);

            var dispatcher = Application.Current.Dispatcher;
            foreach (var item in list)
                dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action<object>(s =>
                    {
                        try
                        {
                            Collection.Remove(s);
                        }
                        catch (Exception e)
                        {
                            Logging.Warn("Despatcher Error : Tasks.ScheduleRemovingCollectionsTask.Execute : {0}.", e.Message);
                        }
                    }), item);
            return null;
        }
    }
}
