/*
 * Declares siteInfo lookup by Id, full listing, insert and update; no delete is offered.
 */
using System.Collections.Generic;
using Model;

namespace IService
{
    public interface IsiteInfo
    {
        siteInfo getById(int Id);
        IList<siteInfo> getAll();
        int insert(siteInfo o);
        int update(siteInfo o);
    }
}
