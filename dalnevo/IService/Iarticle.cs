/*
 * Declares the article store the site works against. Besides lookup, insert, update, delete and a
 * hit counter, it offers paged lists filtered by category, minimum hits, visibility, author or
 * tag, each with a matching count. It also covers tag text, related and hot lists, and per-user
 * hit and like totals.
 */
using System.Collections.Generic;
using Model;

namespace IService
{
    public interface Iarticle
    {
        article getById(int Id);
        int insert(article o);
        int update(article o);
        int del(int Id);
        void updateHits(int Id);
        IList<article> getAll(int page, int pageSize, string title);
        int getCount(string title);
        IList<article> getPicList(int page, int pageSize, int categoryId, int minHits, int isShow, int authorId, string order);
        IList<article> getTextList(int page, int pageSize, int categoryId, int minHits, int isShow, int authorId, string order);
        int getqCount(int categoryId, int isShow, int authorId, int minHits);
        IList<article> getBytag(string tag, int page, int pageSize, int minHits, int isShow, string order);
        int getCountByTag(string tag, int minHits);
        string getTags();
        void delTags(string tag);
        article getMaxMin(int Id, int categoryId, int prev);
        IList<article> getxList(string p1, string p2, string p3, int len, int categoryId, int Id);
        IList<article> getHotListOnDays(int count, int days, int x, int categoryId);
        IList<article> getListInAuthor(int count, string authorIds);
        int getHitCount(int userId);
        int getLikeCount(int userId);
    }
}
