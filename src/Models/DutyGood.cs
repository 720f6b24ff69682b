using CommunityToolkit.Mvvm.ComponentModel;
using ElvoNex.Helpers;

namespace ElvoNex.Models
{
    /// <summary>
    /// A good of a duty set with its excise marks; Quantity counts the marks and CheckedQuantity
    /// the ones scanned.
    /// </summary>
    public class DutyGood : ObservableObject
    {
        private bool _checked;
        private int _checkedQuantity;

        public string Id { get; set; }

        public int Code { get; set; }

        public string Name { get; set; }

        public ObservableRangeCollection<DutyMark> Marks { get; } = new ObservableRangeCollection<DutyMark>();

        public bool Checked
        {
            get => _checked;
            set => SetProperty(ref _checked, value);
        }

        public int Quantity { get; set; }

        public int CheckedQuantity
        {
            get => _checkedQuantity;
            set => SetProperty(ref _checkedQuantity, value);
        }
    }
}
