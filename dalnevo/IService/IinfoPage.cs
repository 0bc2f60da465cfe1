/*
 * Declares Id lookup, full listing, and insert, update and delete calls for infoPage records.
 */
using System.Collections.Generic;
using Model;

namespace IService
{
    public interface IinfoPage
    {
        infoPage getById(int Id);
        IList<infoPage> getAll();
        int insert(infoPage o);
        int update(infoPage o);
        int del(int Id);
    }
}
