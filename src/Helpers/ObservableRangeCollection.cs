/*
 * Lets a batch of items go in with one set of change events instead of one per item. AddRange
 * appends through the inner list, which raises nothing, then reports Count, the indexer and the
 * collection once. ReplaceRange clears and refills the list, and a single Reset covers both steps.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ElvoNex.Helpers
{
    /// <summary>
    /// An observable collection that takes many items with one change notification.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Add reports the new items, Reset the whole list as changed.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            // Throws if a CollectionChanged handler is changing the collection, as the base Add
            // would.
            CheckReentrancy();
            var startIndex = Count;
            // Copied first so a lazy sequence is read only once and the same list goes into the
            // Add event, e.g. three items at start index 5.
            var items = collection.ToList();
            foreach (var item in items)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(notificationMode == NotifyCollectionChangedAction.Add
                ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, startIndex)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void ReplaceRange(IEnumerable<T> collection)
        {
            // Clearing the inner list raises nothing; the one Reset that AddRange sends covers
            // both the removal and the new items.
            Items.Clear();
            AddRange(collection, NotifyCollectionChangedAction.Reset);
        }
    }
}
