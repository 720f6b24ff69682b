/*
 * Edits one goods set. Goods are added by scanned barcode or from a picked catalogue entry, a
 * just-added good can be removed, and the set can be saved or uploaded. Scans set a good's pending
 * AddQuantity rather than its Quantity, and the set's totals are refreshed after each add.
 * Renaming the set saves it after a one-second pause, and a request token ensures only the last of
 * rapid edits triggers that save. That save and the one after upload leave Sent as set, while Save
 * clears Sent and stamps Updated.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using ElvoNex.Messaging;
using ElvoNex.Models;
using ElvoNex.Services.Db;
using Microsoft.Maui.Dispatching;

namespace ElvoNex.ViewModels
{
    public class ItemDetailViewModel : BaseViewModel
    {
        public GoodsSet Item { get; set; }

        private Guid _lastRequest = Guid.Empty;
        /// <summary>
        /// Requires a non-null item, since its Name is read immediately.
        /// </summary>
        public ItemDetailViewModel(GoodsSet item = null)
        {
            Title = item.Name;
            Item = item;
            Item.UpdateTotal();
            item.PropertyChanged +=
                (sender, args) =>
                {
                    if (args.PropertyName == nameof(Item.Name))
                    {
                        var lastRequest = Guid.NewGuid();
                        _lastRequest = lastRequest;
                        Application.Current.Dispatcher.StartTimer(TimeSpan.FromSeconds(1),
                            () =>
                            {
                                if (lastRequest == _lastRequest)
                                {
                                    Task.Run(() => InternalSave(false));
                                }

                                return false;
                            });
                    }
                }; 
        }

        public async Task<Good> TryAddBarcodeAsync(string barCode)
        {
            var addQuantity = 1M;
            var goodCode = 0;
            // A weighted barcode is recognised only when it has 13 characters, a two-character
            // weight prefix is configured, and the code starts with that prefix.
            if (barCode?.Length == 13)
            {
                if (
                    ApplicationSettings.Instance.WeightCodePrefix?.Length == 2 &&
                    barCode.StartsWith(ApplicationSettings.Instance.WeightCodePrefix))
                {
                    // Characters 8 to 12 hold the weight in thousandths. In 2212345012503 they are
                    // 01250, giving an AddQuantity of 1.25.
                    if (int.TryParse(string.Join("", barCode.Skip(7).Take(5).ToArray()), out int result))
                    {
                        addQuantity = result / 1000M;
                        if (ApplicationSettings.Instance.GoodCodeInBarCode)
                        {
                            // Characters 3 to 7 give the good's code, 12345 in the example. If
                            // they do not parse, goodCode stays 0 and lookup falls back to the
                            // barcode.
                            int.TryParse(string.Join("", barCode.Skip(2).Take(5).ToArray()), out goodCode);
                        }
                        else
                        {
                            // Otherwise the first 7 characters become the lookup barcode, 2212345
                            // in the example.
                            barCode = string.Join("", barCode.Take(7).ToArray());
                        }
                    }
                }
            }

            var entry = Item.Goods.FirstOrDefault(g => g.BarCode == barCode || g.Code == goodCode);
            if (entry == null)
            {
                GoodDb goodDto = null;
                if (goodCode > 0)
                {
                    // Lookup by code is tried first, and the barcode is used when no code was
                    // found or no good matched it.
                    goodDto = await DataStore.GetGoodByCodeAsync(goodCode);
                }

                if (goodDto == null)
                {
                    goodDto = await DataStore.GetGoodByBarcodeAsync(barCode);
                }

                if (goodDto != null)
                {
                    entry = new Good
                    {
                        Name = goodDto.Name,
                        BarCode = barCode,
                        Quantity = 0,
                        AddQuantity = addQuantity,
                        Rest = goodDto.Rest,
                        Price = goodDto.Price,
                        Code = goodDto.Code,
                        Added = true
                    };
                    // The new good is marked Added with Quantity 0, so the whole scanned amount is
                    // pending.
                    Item.Goods.Add(entry);
                }
                else
                {
                    // The barcode is unknown both in the set and in the store, so nothing changes.
                    return null;
                }
            }
            else
            {
                // A good already in the set has its pending amount replaced by the scanned amount,
                // not added to it.
                entry.AddQuantity = addQuantity;
            }

            Item.UpdateTotal();
            return entry;
        }

        public Good TryAddGood(GoodDb goodDto, string barCode = null)
        {
            // Matching is by code only, and a good already present is returned without changing
            // its AddQuantity.
            var entry = Item.Goods.FirstOrDefault(g => g.Code == goodDto.Code);
            if (entry == null)
            {
                entry = new Good
                {
                    Name = goodDto.Name,
                    BarCode = barCode ?? string.Empty,
                    Quantity = 0,
                    AddQuantity = 1,
                    Rest = goodDto.Rest,
                    Price = goodDto.Price,
                    Code = goodDto.Code,
                    Added = true
                };

                Item.Goods.Add(entry);
            }

            Item.UpdateTotal();
            return entry;
        }

        public async Task Upload(string id)
        {
            await DataStore.UploadGoods(id, Item);
            // Sent is set after the upload finishes and saved without being reset.
            Item.Sent = true;
            await InternalSave(false);
        }

        public void TryCancelAdd()
        {
            // Only the first good flagged Added is removed.
            var addedGood = Item.Goods.FirstOrDefault(g => g.Added);
            if (addedGood != null)
            {
                Item.Goods.Remove(addedGood);
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await the save.
        /// </summary>
        public async void Save()
        {
            await InternalSave();
        }

        public void UpdateTotal()
        {
            Item.UpdateTotal();
        }

        async Task InternalSave(bool resetSent = true)
        {
            if (resetSent)
            {
                Item.Sent = false;
                Item.Updated = DateTime.Now;
            }

            // A null Id marks a set that was never stored, so it is inserted; otherwise it is
            // updated.
            if (Item.Id == null)
            {
                await DataStore.AddItemAsync(Item);
            }
            else
            {
                await DataStore.UpdateGoodsSetAsync(Item);
            }
        }
    }
}
