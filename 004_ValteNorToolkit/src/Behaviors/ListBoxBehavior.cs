using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace ValteNor.Toolkit.Behaviors
{
    /// <summary>
    /// ListBox’s behavior class.
    /// </summary>
    public static class ListBoxBehavior
    {
        /// <summary>
        /// When true, the ListBox selects and scrolls to the item affected by each change in its
        /// source collection.
        /// </summary>
        public static readonly DependencyProperty IsAutoScrollProperty =
            DependencyProperty.RegisterAttached("IsAutoScroll",
            typeof(bool),
            typeof(ListBoxBehavior),
            new PropertyMetadata(false, OnAutoScrollChanged));

        // The handler that IsAutoScroll added, so that turning it off removes that same handler.
        private static readonly DependencyProperty AutoScrollHandlerProperty =
            DependencyProperty.RegisterAttached("AutoScrollHandler",
            typeof(NotifyCollectionChangedEventHandler),
            typeof(ListBoxBehavior));

        /// <summary>
        /// Gets the Is Auto Scroll.
        /// </summary>
        /// <param name="obj">
        /// DependencyObject.
        /// </param>
        /// <returns>
        /// bool.
        /// </returns>
        public static bool GetIsAutoScroll(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsAutoScrollProperty);
        }

        /// <summary>
        /// Sets the Is Auto Scroll.
        /// </summary>
        /// <param name="obj">
        /// DependencyObject.
        /// </param>
        /// <param name="value">
        /// bool.
        /// </param>
        public static void SetIsAutoScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(IsAutoScrollProperty, value);
        }

        /// <summary>
        /// Set on a control inside a ListBox item; each change away from a non-null value re-adds
        /// the previous value to the ListBox's source collection.
        /// </summary>
        public static readonly DependencyProperty ChangingItemProperty =
            DependencyProperty.RegisterAttached("ChangingItem",
            typeof(object),
            typeof(ListBoxBehavior),
            new PropertyMetadata(null, OnAutoRefreshViewChanged));

        /// <summary>
        /// Gets the Changing Item.
        /// </summary>
        /// <param name="obj">
        /// DependencyObject.
        /// </param>
        /// <returns>
        /// object.
        /// </returns>
        public static object GetChangingItem(DependencyObject obj)
        {
            return obj.GetValue(ChangingItemProperty);
        }

        /// <summary>
        /// Sets the Changing Item.
        /// </summary>
        /// <param name="obj">
        /// DependencyObject.
        /// </param>
        /// <param name="value">
        /// object.
        /// </param>
        public static void SetChangingItem(DependencyObject obj, object value)
        {
            obj.SetValue(ChangingItemProperty, value);
        }

        private static void OnAutoScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var isAutoScroll = (bool)e.NewValue;
            var lb = (ListBox)d;
            var items = lb.Items;
            // Only a source collection that raises change events can be followed; a plain list or
            // array gives null here and is not followed.
            var notify = items.SourceCollection as INotifyCollectionChanged;
            if (notify == null)
            {
                return;
            }

            NotifyCollectionChangedEventHandler handle = (s1, e1) =>
            {
                object newItem = null;
                switch (e1.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Move:
                        // For a batch add or move, the last item of the batch is selected.
                        newItem = e1.NewItems[e1.NewItems.Count - 1];
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // After a removal, select the item now just before the removed position,
                        // or the new first item when index 0 was removed. E.g. removing index 3 of
                        // five items selects the item now at index 2.
                        if (items.Count != 0 && items.Count >= e1.OldStartingIndex)
                        {
                            if (e1.OldStartingIndex <= 0)
                            {
                                newItem = items.GetItemAt(e1.OldStartingIndex);
                            }
                            else
                            {
                                newItem = items.GetItemAt(e1.OldStartingIndex - 1);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Reset:
                        // Replace and Reset leave the selection as it is.
                        break;
                }

                if (newItem != null)
                {
                    lb.SelectedItem = newItem;
                    // Keeps the collection view's current item in step with the selection.
                    items.MoveCurrentTo(newItem);
                    lb.ScrollIntoView(newItem);
                }
            };

            if (isAutoScroll)
            {
                lb.SetValue(AutoScrollHandlerProperty, handle);
                notify.CollectionChanged += handle;
            }
            else
            {
                notify.CollectionChanged -= (NotifyCollectionChangedEventHandler)lb.GetValue(AutoScrollHandlerProperty);
                lb.ClearValue(AutoScrollHandlerProperty);
            }
        }

        private static void OnAutoRefreshViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The first assignment only records the item; the re-add happens on the next change.
            if (e.OldValue == null)
            {
                return;
            }

            var container = d as Control;
            if (container != null)
            {
                var lb = UIHelper.FindVisualParent<ListBox>(container);
                if (lb != null)
                {
                    // Fixed the INotifyPropertyChanged event of list control's item does not be fired
                    // because the the item has children controls when event invoking.
                    // So first, we re-add the item to ListBox manually in order to unbind the children's events. It does not matter if binding the properties with target control again.
                    // Second, we have to invoke the re-add method to background thread due to the operation is conflicted with INotifyPropertyChanged.

                    // ReSharper disable ImplicitlyCapturedClosure
                    lb.Dispatcher.BeginInvoke(new Action<object>(val =>
                         {
                             var items = lb.Items.SourceCollection as IList;
                             if (items != null)
                             {
                                 // Remove then Add raises two collection changes, and the item
                                 // lands wherever Add puts it. If IsAutoScroll is also set on this
                                 // ListBox, the re-added item becomes selected.
                                 items.Remove(val);
                                 items.Add(val);
                             }
                         }), e.OldValue);

                    // ReSharper restore ImplicitlyCapturedClosure
                }
            }
        }
    }
}
