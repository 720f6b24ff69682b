using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ElvoNex.Helpers;

namespace ElvoNex.Models
{
    /// <summary>
    /// A set of goods gathered by scanning. Id stays null until the set is first stored.
    /// </summary>
    public class GoodsSet : ObservableObject
    {
        private string _name;
        private DateTime _updated = DateTime.Now;
        private bool _sent;
        private int _count;
        private decimal _total;

        public string Id { get; set; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public DateTime Created { get; set; } = DateTime.Now;

        public DateTime Updated
        {
            get => _updated;
            set => SetProperty(ref _updated, value);
        }

        public bool Sent
        {
            get => _sent;
            set => SetProperty(ref _sent, value);
        }

        public ObservableRangeCollection<Good> Goods { get; } = new ObservableRangeCollection<Good>();

        public int Count
        {
            get => _count;
            set => SetProperty(ref _count, value);
        }

        public decimal Total
        {
            get => _total;
            set => SetProperty(ref _total, value);
        }

        /// <summary>
        /// Count is the number of goods, Total the sum of their quantities.
        /// </summary>
        public void UpdateTotal()
        {
            Count = Goods.Count;
            Total = Goods.Sum(g => g.Quantity);
        }
    }
}
