/*
 * Generic asynchronous store contract in which add, update and delete report success as a bool,
 * single items are fetched by string id, text search returns matches, and listing can force a
 * refresh.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenneRio.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(T item);
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> SearchItemsAsync(string str);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
