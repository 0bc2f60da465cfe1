/*
 * Declares paged comment listing by article and show value, a total count, insert, delete and
 * commentSH by Id.
 */
using System.Collections.Generic;
using Model;

namespace IService
{
    public interface Icomments
    {
        IList<comments> getAll(int page, int pageSize, int articleId, int show);
        int getCount();
        int insert(comments o);
        int del(int Id);
        int commentSH(int Id);
    }
}
