/*
 * A generic async store contract for T: add, update, delete, fetch by id or fetch all with an
 * optional forced refresh, pull and sync, plus goods download and barcode lookup.
 */
using ElvoNex.Services.Db;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvoNex.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(T item);
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
        Task<bool> PullLatestAsync();
        Task<bool> SyncAsync();
        Task<bool> DownloadGoodsAsync();
        Task<GoodDb> GetGoodByBarcodeAsync(string barcode);
        /// <summary>
        /// This is the only member that returns synchronously, and it gives goods as an array
        /// rather than a Task.
        /// </summary>
        GoodDb[] GetAllGoods();
    }
}
