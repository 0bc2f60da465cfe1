/*
 * Declares follow lookup by userId, plus insert and update; there is no delete.
 */
using System.Collections.Generic;
using Model;

namespace IService
{
    public interface Ifollow
    {
        follow getByUserId(int userId);
        int insert(follow o);
        int update(follow o);
    }
}
