/*
 * Declares Id lookup, full listing, and insert, update and delete calls for flink records.
 */
using System.Collections.Generic;
using Model;

namespace IService
{
    public interface Iflink
    {
        flink getById(int Id);
        IList<flink> getAll();
        int insert(flink o);
        int update(flink o);
        int del(int Id);
    }
}
