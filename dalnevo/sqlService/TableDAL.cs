using System.Collections.Generic;

namespace sqlService
{
    /// <summary>The plain table calls that the small tables share; the table is named after T.</summary>
    public abstract class TableDAL<T> where T : new()
    {
        /// <summary>
        /// The table is named after the type: TableDAL&lt;flink&gt; uses the table flink. Each
        /// closed generic type gets its own copy of this field.
        /// </summary>
        static readonly string table = typeof(T).Name;

        public T getById(int Id) { return DbHelper.First<T>("SELECT * FROM " + table + " WHERE Id=@p0", Id); }
        /// <summary>
        /// Oldest first, by Id.
        /// </summary>
        public IList<T> getAll() { return DbHelper.Query<T>("SELECT * FROM " + table + " ORDER BY Id"); }
        public int insert(T o) { return DbHelper.Insert(table, o); }
        public int update(T o) { return DbHelper.Update(table, o); }
        public int del(int Id) { return DbHelper.Execute("DELETE FROM " + table + " WHERE Id=@p0", Id); }
    }
}
