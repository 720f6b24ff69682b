/*
 * Binds one good of a set to the screen. Every shown field notifies the view through SetProperty,
 * but only when its value actually changes. Id, Code and Added are plain properties. Quantity and
 * AddQuantity are separate decimal amounts, and UpdateTotal on the set sums only Quantity.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ElvoNex.Models
{
    /// <summary>
    /// One good in a set. Added marks a good put in by the last scan and not saved yet.
    /// </summary>
    public class Good : ObservableObject
    {
        private string _name;
        private string _barCode;
        private decimal _quantity;
        private decimal _addQuantity;
        private decimal _price;
        private decimal _rest;

        public string Id { get; set; }

        public int Code { get; set; }

        public string BarCode
        {
            get => _barCode;
            set => SetProperty(ref _barCode, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public decimal Quantity
        {
            get => _quantity;
            set => SetProperty(ref _quantity, value);
        }

        public decimal AddQuantity
        {
            get => _addQuantity;
            set => SetProperty(ref _addQuantity, value);
        }

        public decimal Price
        {
            get => _price;
            set => SetProperty(ref _price, value);
        }

        public decimal Rest
        {
            get => _rest;
            set => SetProperty(ref _rest, value);
        }

        /// <summary>
        /// Setting this raises no notification, so a view bound to it won't refresh.
        /// </summary>
        public bool Added { get; set; }
    }
}
