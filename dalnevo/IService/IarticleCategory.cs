/*
 * Declares category lookups by Id or by categoryEname, a full list, and insert, update and delete
 * calls that return an int.
 */
using System.Collections.Generic;
using Model;

namespace IService
{
    public interface IarticleCategory
    {
        articleCategory getById(int Id);
        articleCategory getByName(string categoryEname);
        IList<articleCategory> getAll();
        int Insert(articleCategory o);
        int update(articleCategory o);
        int del(int Id);
    }
}
