/*
 * Contract for a string-keyed object cache, implemented by CacheHelper.
 */
namespace CacheService
{
    public interface ICache
    {
        void Add(string key, object value);

        void Delete(string key);

        object Get(string key);
    }
}
