/*
 * Declares Id lookup, full listing, and insert, update and delete calls for userType records.
 */
using System.Collections.Generic;
using Model;

namespace IService
{
    public interface IuserType
    {
        userType getById(int Id);
        IList<userType> getAll();
        int insert(userType o);
        int update(userType o);
        int del(int Id);
    }
}
