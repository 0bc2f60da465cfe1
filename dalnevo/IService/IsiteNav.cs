/*
 * Declares Id lookup, full listing, and insert, update and delete calls for siteNav records.
 */
using System.Collections.Generic;
using Model;

namespace IService
{
    public interface IsiteNav
    {
        siteNav getById(int Id);
        IList<siteNav> getAll();
        int insert(siteNav o);
        int update(siteNav o);
        int del(int Id);
    }
}
