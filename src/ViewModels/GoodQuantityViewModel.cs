/*
 * Edits the quantity of one good on a separate copy, and writes the result back to the original
 * only in Apply. In edit mode, the plus and minus commands change the copy's quantity directly. In
 * add mode they change a pending amount to add, and TotalQuantity follows as the original quantity
 * plus that amount.
 */
using ElvoNex.Models;

namespace ElvoNex.ViewModels
{
    public class GoodQuantityViewModel : BaseViewModel
    {
        private Good _rawItem;

        public Good Item { get; set; }

        private decimal _totalQuantity;

        public decimal TotalQuantity
        {
            get { return _totalQuantity; }
            set { SetProperty(ref _totalQuantity, value); }
        }

        private decimal _addQuantity;

        public decimal AddQuantity {
            get { return _addQuantity; }
            set { SetProperty(ref _addQuantity, value); }
        }

        private bool _editMode = true;

        public bool EditMode {
            get { return _editMode; }
            set { SetProperty(ref _editMode, value); }
        }

        private bool _addMode = true;

        public bool AddMode {
            get { return _addMode; }
            set { SetProperty(ref _addMode, value); }
        }

        public Command IncreaseQuantityCommand { get; set; }

        public Command DecreaseQuantityCommand { get; set; }

        public GoodQuantityViewModel(Good item, bool editMode)
        {
            EditMode = editMode;
            AddMode = !editMode;
            Title = "Количество товара";
            _rawItem = item;
            // This is the working copy, and AddQuantity is not copied into it.
            Item = new Good
            {
                Code = _rawItem.Code,
                BarCode = _rawItem.BarCode,
                Id = _rawItem.Id,
                Name = _rawItem.Name,
                Quantity = _rawItem.Quantity,
                Price = _rawItem.Price,
                Rest = _rawItem.Rest
            };
            
            // The pending add amount moves from the original good to this model and is zeroed
            // there, so it is counted only once.
            AddQuantity = item.AddQuantity;
            item.AddQuantity = 0m;
            TotalQuantity = Item.Quantity + AddQuantity;

            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(AddQuantity))
                {
                    // The total is clamped at zero. Quantity 5 with AddQuantity -7 shows a total
                    // of 0, while AddQuantity itself stays -7.
                    TotalQuantity = Math.Max(0, item.Quantity + AddQuantity);
                }
            };

            IncreaseQuantityCommand = new Command(async () =>
            {
               
                if (EditMode)
                {
                    Item.Quantity+=1;
                }
                else
                {
                    AddQuantity++;
                }
            });

            DecreaseQuantityCommand = new Command(async () =>
            {
                if (EditMode)
                {
                    // In edit mode the quantity cannot drop below zero.
                    Item.Quantity = Math.Max(Item.Quantity - 1, 0);
                }
                else
                {
                    // The amount to add has no lower bound; a negative value subtracts from the
                    // total.
                    AddQuantity--;
                }
            });
        }

        public void Apply()
        {
            if (EditMode)
            {
                _rawItem.Quantity = Item.Quantity;
            }
            else
            {
                // In add mode the original receives the clamped total, not its old quantity plus
                // the raw add amount.
                _rawItem.Quantity = TotalQuantity;
            }
        }
    }
}
