/*
 * Reads and writes article categories through DbHelper with one SQL statement per call, looking
 * rows up either by Id or by the categoryEname column.
 */
using System.Collections.Generic;
using Model;

namespace sqlService
{
    /// <summary>Article categories in the articleCategory table.</summary>
    public class articleCategoryDAL : IService.IarticleCategory
    {
        public articleCategory getById(int Id) { return DbHelper.First<articleCategory>("SELECT * FROM articleCategory WHERE Id=@p0", Id); }
        /// <summary>
        /// An unknown name returns a default category rather than null, as First does for every
        /// lookup.
        /// </summary>
        public articleCategory getByName(string categoryEname) { return DbHelper.First<articleCategory>("SELECT * FROM articleCategory WHERE categoryEname=@p0", categoryEname); }
        /// <summary>
        /// Lists newest first (Id descending), unlike TableDAL's ascending order.
        /// </summary>
        public IList<articleCategory> getAll() { return DbHelper.Query<articleCategory>("SELECT * FROM articleCategory ORDER BY Id DESC"); }
        /// <summary>
        /// Returns 1 when a new row id came back and 0 otherwise, not the new Id itself.
        /// </summary>
        public int Insert(articleCategory o) { return DbHelper.Insert("articleCategory", o) > 0 ? 1 : 0; }
        public int update(articleCategory o) { return DbHelper.Update("articleCategory", o); }
        public int del(int Id) { return DbHelper.Execute("DELETE FROM articleCategory WHERE Id=@p0", Id); }
    }
}
