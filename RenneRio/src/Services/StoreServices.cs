/*
 * Keeps an in-memory list of shops that GetItemsAsync replaces with the server's Shops list. Add,
 * update, delete, lookup and search work on that list alone, so lookup and search find nothing
 * until GetItemsAsync or AddItemAsync has run.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivoRia.Models;

namespace RenneRio.Services
{
    public class StoreServices : IDataStore<Shop>
    {
        List<Shop> items;

        public StoreServices()
        {
            this.items = new List<Shop>();
        }

        public async Task<bool> AddItemAsync(Shop item)
        {
            this.items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(Shop item)
        {
            // Removes the shop with the same Id, if any, and appends the new one, so an updated
            // shop moves to the end. With no match, the shop is simply added.
            var _item = items.Where((Shop arg) => arg.Id == item.Id).FirstOrDefault();
            items.Remove(_item);
            items.Add(item);

            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(Shop item)
        {
            var _item = items.Where((Shop arg) => arg.Id == item.Id).FirstOrDefault();
            items.Remove(_item);

            return await Task.FromResult(true);
        }

        public async Task<Shop> GetItemAsync(string id)
        {
            return await Task.FromResult(items.FirstOrDefault(s => s.Id == id));
        }

        public async Task<IEnumerable<Shop>> GetItemsAsync(bool forceRefresh = false)
        {
            var getShopsStr = await Helpers.ServiceHelper.CmosHttpGet("Shops");
            // The whole list is replaced on every call.
            items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Shop>>(getShopsStr);
            return await Task.FromResult(items);
        }

        public async Task<IEnumerable<Shop>> SearchItemsAsync(string str) {
            // Queries shorter than two characters give an empty result.
            if (str.Length < 2) {
                return new List<Shop>();
            }

            // Both sides are lowercased, then folded. For example, "Çiçek" becomes "cicek", so the
            // query "cic" matches it.
            var datas = items.Where(x => ToInvariantCapableString(x.ShopName.ToLowerInvariant()).Contains(ToInvariantCapableString(str.ToLowerInvariant())));
            return await Task.FromResult(datas);
        }

        private string ToInvariantCapableString(string input)
        {
            // Folds the lowercase Turkish letters ş, ç, ö, ü, ı and ğ to ASCII letters. Uppercase
            // forms are left as they are, which is why both callers lowercase first.
            return input.Replace('ş', 's').Replace('ç', 'c').Replace('ö', 'o').Replace('ü', 'u').Replace('ı', 'i').Replace('ğ', 'g');
        }
    }
}
