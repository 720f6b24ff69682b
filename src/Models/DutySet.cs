/*
 * Holds a duty set for display. Updated and AllChecked raise change notifications so the list
 * refreshes when they change, while Id, Name and Created are plain properties. Goods is a range
 * collection that can be refilled with one event.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using ElvoNex.Helpers;

namespace ElvoNex.Models
{
    /// <summary>
    /// A downloaded set of goods whose excise marks are checked by scanning.
    /// </summary>
    public class DutySet : ObservableObject
    {
        private DateTime _updated;
        private bool _allChecked;

        public string Id { get; set; }

        public string Name { get; set; }

        public DateTime Created { get; set; }

        public DateTime Updated
        {
            get => _updated;
            set => SetProperty(ref _updated, value);
        }

        public bool AllChecked
        {
            get => _allChecked;
            set => SetProperty(ref _allChecked, value);
        }

        public ObservableRangeCollection<DutyGood> Goods { get; } = new ObservableRangeCollection<DutyGood>();
    }
}
