/*
 * Serves the pages and page fragments of a wallpaper site: site-wide and category listings, tag
 * listings, search, article detail, pagers, comments, user info snippets and follow relations.
 * Every action reads or writes through the injected services; many return partial views or plain
 * Content strings that larger pages pull in as fragments. Listing actions share the qType switch:
 * 0 sorts by id, 1 sorts by id and passes 200 where the others pass 0, and 2 sorts by hits; page
 * numbers are zero-based. The current user is taken from the "userId" cookie, read through
 * Html.readCookie, usually after checking User.Identity.IsAuthenticated. Follow relations live in
 * one follow record per user as comma-separated id strings, myFollow and followMe, and addFollow
 * and delFollow edit both users' records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization.Json;
using dalnevo.Models;
using TextHelper;
using CacheService;
using Autofac;
using Autofac.Integration.Mvc;
namespace dalnevo.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Data services and the cache come in through the constructor; readonly keeps them fixed
        /// for the controller's lifetime.
        /// </summary>
        private readonly IService.IarticleCategory _articleCategoryDAL;
        private readonly IService.Iarticle _articleDAL;
        private readonly IService.Icomments _commentsDAL;
        private readonly IService.IuserInfo _userInfoDAL;
        private readonly IService.IinfoPage _infoPageDAL;
        private readonly IService.Iflink _flinkDAL;
        private readonly IService.IsiteNav _siteNavDAL;
        private readonly IService.IuserType _userTypeDAL;
        private readonly IService.IsiteInfo _siteInfoDAL;
        /// <summary>
        /// Holds the tag list under "tags" and its build time under "tagsTime"; getTags reads and
        /// fills it.
        /// </summary>
        private readonly ICache _Cache;
        private readonly IService.Ifollow _followDAL;
        /// <summary>
        /// Stores each dependency as given, with no null checks, so a missing service only fails
        /// when an action uses it.
        /// </summary>
        public HomeController(IService.IarticleCategory articleCategoryDAL,
            IService.Iarticle articleDAL,
            IService.Icomments commentsDAL,
            IService.IuserInfo userinfoDAL,
            IService.IinfoPage infoPageDAL,
            IService.Iflink flinkDAL,
            IService.IsiteNav siteNavDAL,
            IService.IuserType userTypeDAL,
            IService.IsiteInfo siteInfoDAL,
            ICache Cache,
            IService.Ifollow followDAL
            )
        {
            this._articleCategoryDAL = articleCategoryDAL;
            this._articleDAL = articleDAL;
            this._commentsDAL = commentsDAL;
            this._userInfoDAL = userinfoDAL;
            this._infoPageDAL = infoPageDAL;
            this._flinkDAL = flinkDAL;
            this._siteNavDAL = siteNavDAL;
            this._userTypeDAL = userTypeDAL;
            this._siteInfoDAL = siteInfoDAL;
            this._Cache = Cache;
            this._followDAL = followDAL;

        }
        /// <summary>
        /// Sets the title, meta tags and sort-link strip for the site-wide or one-category listing;
        /// this action loads no article list itself. query is a category name, and a non-blank
        /// query that matches no category yields 404.
        /// </summary>
        public ActionResult Index(int? page, int? qType, string query)
        {
            Model.siteInfo mySi = _siteInfoDAL.getById(1);
            // getByName is expected to return an object even when nothing matches, because the
            // next line reads Id without a null check; an Id of 0 means site-wide.
            Model.articleCategory myAc = _articleCategoryDAL.getByName(Html.InputText(query,50));
            int cid = myAc.Id;
            string sname = "";
            if (!string.IsNullOrWhiteSpace(query) && cid == 0)
            {
                return new HttpNotFoundResult();
            }
            // The first page (page null or below 1) gets full meta tags. Later pages only get a
            // page-number title, so keyWords and KeyDesption stay unset there.
            if (page == null || page < 1)
            {
                if (cid == 0)
                {
                    ViewBag.Title = mySi.siteTitle;
                    ViewBag.keyWords = "\n<meta name=\"keywords\" content=\"" + mySi.siteKeywords + "\" />";
                    ViewBag.KeyDesption = "\n<meta name=\"Description\" content=\"" + mySi.siteDesption + "\" />";
                    // A missing qType counts as 1; types 0 and 2 blank the meta tags and add a
                    // suffix, while 1 and any other value keep the plain title.
                    switch (qType ?? 1)
                    {
                        case 0:
                            ViewBag.Title = mySi.siteName + "_桌面壁纸_最新";
                            ViewBag.keyWords = "";
                            ViewBag.KeyDesption = "";
                            break;
                        case 1:
                            ViewBag.Title = mySi.siteTitle;
                            break;
                        case 2:
                            ViewBag.Title = mySi.siteName + "_桌面壁纸_热门";
                            ViewBag.keyWords = "";
                            ViewBag.KeyDesption = "";
                            break;
                        default:
                            ViewBag.Title = mySi.siteTitle;
                            break;
                    }
                }
                else
                {
                    ViewBag.Title = myAc.categoryTitle;
                    ViewBag.keyWords = "\n<meta name=\"keywords\" content=\"" + myAc.categoryKeyowrds + "\" />";
                    ViewBag.KeyDesption = "\n<meta name=\"Description\" content=\"" + myAc.categoryDesption + "\" />";

                    switch (qType ?? 1)
                    {
                        case 0:
                            ViewBag.Title += "_最新";
                            ViewBag.keyWords = "";
                            ViewBag.KeyDesption = "";
                            break;
                        case 1:
                            ViewBag.Title = myAc.categoryTitle;
                            break;
                        case 2:
                            ViewBag.Title += "_热门";
                            ViewBag.keyWords = "";
                            ViewBag.KeyDesption = "";
                            break;
                        default:
                            ViewBag.Title = myAc.categoryTitle;
                            break;
                    }
                }
            }
            else
            {
                // Here a null qType falls to default rather than to 1. Pages are zero-based, so
                // page 2 shows as 第3页.
                switch (qType)
                {
                    case 0:
                        ViewBag.Title = "_桌面壁纸_最新_第" + (page + 1) + "页";
                        break;
                    case 1:
                        ViewBag.Title = "_桌面壁纸_推荐_第" + (page + 1) + "页";
                        break;
                    case 2:
                        ViewBag.Title = "_桌面壁纸_热门_第" + (page + 1) + "页";
                        break;
                    default:
                        ViewBag.Title = "_桌面壁纸_最新_第" + (page + 1) + "页";
                        break;
                }
                sname = myAc.categoryName;
                if (string.IsNullOrWhiteSpace(sname)) sname = mySi.siteName;
            }
            ViewBag.Title = sname + ViewBag.Title;
            // The view shows the category name, or a site-wide label when there is no category.
            ViewData["dqName"] = string.IsNullOrEmpty(myAc.categoryName) ? "全站桌面壁纸" : myAc.categoryName;
            ViewData["qType"] = qType ?? 1;
            ViewData["cId"] = cid;
            ViewData["page"] = page ?? 0;
            int qt = qType ?? 1;
            if (cid == 0)
            {
                // The site-wide strip links 推荐 to the host root and uses relative "hot" and "new"
                // links; the entry matching qt gets class "dq", the others "none".
                ViewData["queryStr"] = "<a class=\"" + (qt == 1 ? "dq" : "none") + "\" href=\"http://" + Request.Url.Host + "\" title=\"浏览有一定欢迎程度的桌面壁纸\">推荐</a>\n<a class=\"" + (qt == 2 ? "dq" : "none") + "\" href=\"hot\" title=\"按热门排列浏览桌面壁纸\">热门</a>\n<a class=\"" + (qt == 0 ? "dq" : "none") + "\" href=\"new\" title=\"按最新发布时间浏览桌面壁纸\">最新</a>";
            }
            else
            {
                // Category links are rooted at /{categoryEname}, with /hot and /new added for the
                // other sorts.
                ViewData["queryStr"] = "<a class=\"" + (qt == 1 ? "dq" : "none") + "\" href=\"/" + myAc.categoryEname + "\" title=\"浏览有一定欢迎程度的桌面壁纸\">推荐</a>\n<a class=\"" + (qt == 2 ? "dq" : "none") + "\" href=\"/" + myAc.categoryEname + "/hot\" title=\"按热门排列浏览桌面壁纸\">热门</a>\n<a class=\"" + (qt == 0 ? "dq" : "none") + "\" href=\"/" + myAc.categoryEname + "/new\" title=\"按最新发布时间浏览桌面壁纸\">最新</a>";
            }
            return View();
        }
        /// <summary>
        /// Tag列表页
        /// </summary>
        /// <param name="tag">Tag</param>
        /// <returns></returns>
        public ActionResult getListBytag(string tag, int? page,int? qType)
        {
            // The title is built from tag as received, before the InputText call on the next line
            // changes it.
            ViewBag.Title = tag + "_桌面壁纸_高清图片";
            tag = Html.InputText(tag, 50);
            int qt = qType ?? 1;
            int pp = page ?? 0;
            IList<Model.article> myal = new List<Model.article>();
            // Twenty articles per page. Any qt outside 0–2 lists like 0, but ViewData qType keeps
            // that value, so no link in the strip gets class "dq".
            switch (qt)
            {
                case 0:
                    myal = _articleDAL.getBytag(tag, pp, 20, 0, 1, "id");
                    ViewBag.Title += "_最新";
                    break;
                case 1:
                    myal = _articleDAL.getBytag(tag, pp, 20, 200, 1, "id");
                    break;
                case 2:
                    myal = _articleDAL.getBytag(tag, pp, 20, 0, 1, "hits");
                    ViewBag.Title += "_热门";
                    break;
                default:
                    myal = _articleDAL.getBytag(tag, pp, 20, 0, 1, "id");
                    break;
            }
            // The page suffix is added only for page 1 and up, shown one higher, so page 1 reads
            // 第2页.
            if (page >0 && page != null)
            {
                ViewBag.Title += "_第" + (page + 1) + "页";
            }
            ViewData["page"] = page ?? 0;
            ViewData["qType"] = qt;
            ViewData["dqName"] = tag;
            // The tag is escaped with Uri.EscapeDataString in each href so spaces and symbols stay
            // valid in the path.
            ViewData["queryStr"] = "<a class=\"" + (qt == 1 ? "dq" : "none") + "\" href=\"/tag/" + Uri.EscapeDataString(tag) + "\" title=\"浏览有一定欢迎程度的桌面壁纸\">推荐</a>\n<a class=\"" + (qt == 2 ? "dq" : "none") + "\" href=\"/tag/" + Uri.EscapeDataString(tag) + "/hot\" title=\"按热门排列浏览桌面壁纸\">热门</a>\n<a class=\"" + (qt == 0 ? "dq" : "none") + "\" href=\"/tag/" + Uri.EscapeDataString(tag) + "/new\" title=\"按最新发布时间浏览桌面壁纸\">最新</a>";
            return View(myal);
        }
        /// <summary>
        /// 搜索结果页
        /// </summary>
        /// <param name="kw"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public ActionResult search(string kw, int? page)
        {
            // kw goes through InputText with 50 for display, then again with 20 for the query, so
            // the search term is the 20-limited form.
            ViewBag.Title = "壁纸搜索_桌面壁纸_高清图片";
            kw = Html.InputText(kw, 50);
            IList<Model.article> myal = _articleDAL.getAll(page ?? 0, 20, Html.InputText(kw,20));
            ViewData["kw"] = kw;
            ViewData["page"] = page ?? 0;
            return View(myal);
        }
        /// <summary>
        /// 底部版权
        /// </summary>
        /// <returns></returns>
        public ActionResult getFooter()
        {
            ViewData["foot"] = _siteInfoDAL.getById(1).siteCopyRight;
            return PartialView();
        }
        /// <summary>
        /// 导航
        /// </summary>
        /// <returns></returns>
        public ActionResult getNav()
        {
            IList<Model.siteNav> sn = _siteNavDAL.getAll();
            return PartialView(sn);
        }
        /// <summary>
        /// 全部Tags
        /// </summary>
        /// <returns></returns>
        public ActionResult getTags()
        {
            // Cache-aside: the cached list is returned when present; otherwise it is rebuilt from
            // the articles' tag string and stored.
            IList<tag> myt = new List<tag>();
            if (_Cache.Get("tags") != null)
            {
                myt = ((IList<tag>)_Cache.Get("tags"));
            }
            else
            {
                string mytq = _articleDAL.getTags();
                // Example: "a,b,,a" splits to a, b, "", a. The dedupe keeps first-seen order,
                // giving a, b, "", and the empty entry is then skipped, leaving two tags.
                string[] tgs = mytq.Split(',');
                List<string> tgsl = new List<string>();
                foreach (var item in tgs)
                {
                    if (!tgsl.Contains(item)) tgsl.Add(item);
                }
                foreach (var item in tgsl)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        tag mt = new tag();
                        mt.tagText = item;
                        mt.tagLink = "";
                        myt.Add(mt);
                    }
                }
                // Nothing in this controller removes "tags", so changes to tags show only once the
                // cache drops the entry; "tagsTime" is written here and not read in this file.
                _Cache.Add("tags", myt);
                _Cache.Add("tagsTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            return PartialView(myt);
        }
        /// <summary>
        /// 栏目名
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public ActionResult getCategoryName(int Id)
        {
            // getById must return an object for any Id, since categoryName is read without a null
            // check.
            return Content(_articleCategoryDAL.getById(Id).categoryName);
        }
        /// <summary>
        /// 栏目英文名
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public ActionResult getCategoryEname(int Id)
        { 
            return Content(_articleCategoryDAL.getById(Id).categoryEname);
        }
        /// <summary>
        /// 列表
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        [ChildActionOnly]
        public ActionResult getList(int Id,int page,int qType)
        {
            // Same qType mapping as the tag list, except every qType other than 0 or 1 sorts by
            // hits; 20 items per page.
            IList<Model.article> myal = new List<Model.article>();
            if (qType == 0)
            {
                myal = _articleDAL.getPicList(page, 20, Id, 0, 1, 0, "id");
            }
            else if (qType == 1)
            {
                myal = _articleDAL.getPicList(page, 20, Id, 200, 1, 0, "id");
            }
            else
            {
                myal = _articleDAL.getPicList(page, 20, Id, 0, 1, 0, "hits");
            }
            ViewData["qType"] = qType;
            ViewData["cId"] = Id;
            ViewData["page"] = page;
            //管理权限
            ViewData["isManage"] = 0;
            if (User.Identity.IsAuthenticated)
            {
                // int.Parse throws if the cookie value is not a number, so a signed-in request
                // without a numeric userId cookie fails here.
                int userId = int.Parse(Html.readCookie("userId"));
                string mytyn = _userTypeDAL.getById(_userInfoDAL.getById(userId).userType).TypeName;
                if (string.IsNullOrEmpty(mytyn)) mytyn = "注册会员";
                if (mytyn.IndexOf("会员") < 0)
                {
                    ViewData["isManage"] = 1;
                }
            }
            return PartialView(myal);
        }
        /// <summary>
        /// 分页class
        /// </summary>
        /// <returns></returns>
        public ActionResult pagerClass(int? page, int? cId,int qType)
        {
            // The count passes 200 only for qType 1, matching the list query in getList, so the
            // pager totals line up with the listed items.
            int count = qType == 1 ? _articleDAL.getqCount(cId ?? 0, 1, 0, 200) : _articleDAL.getqCount(cId ?? 0, 1, 0, 0);
            string cidStr = _articleCategoryDAL.getById(cId ?? 0).categoryEname;
            // Example: categoryEname "abc" with qType 2 gives "/abc/hot/page/". With no English
            // name, as site-wide, the URL falls back to "?qType=2&page=".
            string myurl="/"+cidStr;
            if(qType==0)myurl+="/new";
            if(qType==2)myurl+="/hot";
            myurl+="/page/";
            if(string.IsNullOrEmpty(cidStr))myurl="?qType="+qType+"&page=";
            ViewData["pager"] = Html.fPage2(myurl, count, 20, page ?? 0, "");
            return PartialView();
        }
        /// <summary>
        /// 分页 tag
        /// </summary>
        /// <param name="page"></param>
        /// <param name="cId"></param>
        /// <returns></returns>
        public ActionResult pagerTag(int? page, string tag,int qType)
        {
            // Counts with 200 only for qType 1, as getListBytag does for its list.
            int count =  qType== 1 ? _articleDAL.getCountByTag(tag,200) : _articleDAL.getCountByTag(tag,0);
            string myurl = "/tag/"+Uri.EscapeDataString(tag)+"/";
            // A qType outside 0–2 leaves the URL as "/tag/{tag}/" with no "page/" segment.
            switch(qType)
            {
                case 0:
                    myurl += "new/page/";
                    break;
                case 1:
                    myurl += "page/";
                    break;
                case 2:
                    myurl += "hot/page/";
                    break;
            }
            ViewData["pager"] = Html.fPage2(myurl, count, 20, page ?? 0, "");
            return PartialView();
        }
        /// <summary>
        /// 搜索分页
        /// </summary>
        /// <param name="page"></param>
        /// <param name="kw"></param>
        /// <returns></returns>
        public ActionResult pagerKw(int? page, string kw)
        {
            int count = _articleDAL.getCount(Html.InputText(kw,50));
            // kw is URL-encoded here and the page number is appended by the pager, for example
            // "/search?kw=x&page=".
            string myurl = "/search?kw=" + HttpUtility.UrlEncode(kw) + "&page=";
            ViewData["pager"] = Html.fPage2(myurl, count, 20, page ?? 0, "");
            return PartialView();
        }
        /// <summary>
        /// Lets a manager-type user (type name without 会员) add 300 hits to an article, which lifts
        /// it in hits-sorted lists. Returns "1" on success and "0" otherwise.
        /// </summary>
        public ActionResult tui(int Id)
        {
            if (User.Identity.IsAuthenticated)
            {
                int userId = int.Parse(Html.readCookie("userId"));
                string mytyn = _userTypeDAL.getById(_userInfoDAL.getById(userId).userType).TypeName;
                if (string.IsNullOrEmpty(mytyn)) mytyn = "注册会员";
                if (mytyn.IndexOf("会员") < 0)
                {
                    Model.article mya = _articleDAL.getById(Id);
                    // Read-modify-write: the whole article is loaded, changed and saved back
                    // through update.
                    mya.Hits += 300;
                    _articleDAL.update(mya);
                    return Content("1");
                }
                else
                {
                    return Content("0");
                }
            }
            else
            {
                return Content("0");
            }
        }
        public ActionResult getArticleById(int Id)
        {
            // Each detail view adds one hit by loading, incrementing and saving the article before
            // rendering.
            Model.article mya = _articleDAL.getById(Id);
            //点击数+1
            mya.Hits += 1;
            _articleDAL.update(mya);
            
            Model.userInfo myui = _userInfoDAL.getById(mya.articleAuthorId);
            ViewData["addertx"] = myui.userTX;
            ViewData["adderName"] = myui.userName;
            ViewData["hitCount"] = _articleDAL.getHitCount(myui.Id);
            // articleSummary holds comma-separated tags. Each one is URL-escaped for the link and
            // HTML-encoded for the text; an empty summary still yields one link with an empty tag.
            string[] tags = mya.articleSummary.Split(',');
            string mytags="";
            foreach (var item in tags)
            {
                mytags+=" <a href=\"/tag/"+Uri.EscapeDataString(item)+"\">#"+HttpUtility.HtmlEncode(item)+"</a> ";
            }
            ViewData["tagLink"] = mytags;


            //获取栏目
            Model.articleCategory myac = _articleCategoryDAL.getById(mya.articleCategoryId);
            // Builds the breadcrumb link from the category's English name and display name.
            ViewData["category"] = "<a href=\"/" + myac.categoryEname + "\">" + myac.categoryName + "</a>";
            return View(mya);

        }
        /// <summary>
        /// 显示用户信息
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public ActionResult showUser(int Id)
        {
            // Id 0 renders nothing. Otherwise userQM is replaced by the user-type name only on
            // this loaded object for display, with a fallback type name and a default avatar.
            if (Id == 0) return Content("");
            Model.userInfo myu = _userInfoDAL.getById(Id);
            myu.userQM = _userTypeDAL.getById(myu.userType).TypeName;
            if (string.IsNullOrWhiteSpace(myu.userQM)) myu.userQM = "注册会员";
            if (string.IsNullOrWhiteSpace(myu.userTX)) myu.userTX = "/style/images/notx.gif";
            return PartialView(myu);
        }
        [ChildActionOnly]
        public ActionResult relatedRecommend(string articleTitle, int categoryId,int Id)
        { 
            //id排序
            articleTitle = _articleDAL.getById(Id).articleTitle;
            string myp1="";
            string myp2 = "";
            string myp3 = "";
            // Substring throws when the title is too short, and the catch keeps whatever parts
            // were already set. Length 6 sets only myp1; length 8 sets myp1 and myp2 (chars 3–6);
            // length 9 or more sets all three.
            try
            {
				myp1 = articleTitle.Substring(0, 1);
				myp2 = articleTitle.Substring(3, 4);
				myp3 = articleTitle.Substring(4, 5);
			}
			catch{
				
			}
            // Asks for 6 related articles in the category, matched on the three title fragments;
            // empty fragments are passed as "".
            IList<Model.article> myal = _articleDAL.getxList(myp1,myp2,myp3, 6, categoryId,Id);
            return PartialView(myal);
        }
        [ChildActionOnly]
        public ActionResult showArticleHot(int categoryId)
        {
            IList<Model.article> myal = _articleDAL.getHotListOnDays(12,14,0,categoryId);
            return PartialView(myal);
        }
        /// <summary>
        /// 栏目热图片
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public ActionResult getCategoryHot(int categoryId, int len)
        {
            // Uses the first page of len items in the category, sorted by hits.
            IList<Model.article> myal = _articleDAL.getPicList(0, len, categoryId, 0, 1, 0, "hits");
            return PartialView(myal);
        }
        /// <summary>
        /// 栏目新图片
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public ActionResult getCategoryNew(int categoryId, int len,int Id)
        {
            // Passes empty title fragments, so only length, category and Id shape the result.
            IList<Model.article> myal = _articleDAL.getxList("","","",len, categoryId, Id);
            return PartialView(myal);
        }
        /// <summary>
        /// 评论列表
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public ActionResult getCommentsList(int? Id)
        {
            // Loads the first 10 comments for the article; a null Id becomes 0.
            IList<Model.comments> mycl = _commentsDAL.getAll(0, 10, Id ?? 0,1);
            Model.userInfo myu=new Model.userInfo();
            // Returns a non-breaking space instead of an empty string when there are no comments.
            if(mycl.Count==0) return Content("&nbsp;"); 
            string mys="";
            for (int i = 0; i < mycl.Count; i++)
            {
                // commentFrom holds the author's user id as text. Any exception for one comment,
                // such as a non-numeric commentFrom, silently drops just that comment from the
                // HTML.
                try
                {
                    myu = _userInfoDAL.getById(int.Parse(mycl[i].commentFrom));
                    if (string.IsNullOrWhiteSpace(myu.userTX)) myu.userTX = "/style/images/notx.gif";
                    mys += "<div class=\"gst\"><div class=\"uif\">  <a target=\"_blank\" title=\"" + myu.userName + "\" href=\"/user/" + mycl[i].commentFrom + "\"><img src=\"" + myu.userTX + "\" /></a> </div><div class=\"cif\">  <div class=\"s1\">" + mycl[i].commentText + "</div> <div class=\"s2\">"+mycl[i].commentTime+"</div></div> </div>";
                }
                catch{ }
            }
            return Content(mys);
        }
        /// <summary>
        /// 添加评论
        /// </summary>
        /// <param name="pContent"></param>
        /// <param name="articeId"></param>
        /// <param name="urlAddress"></param>
        /// <returns></returns>
        public ActionResult addComment(string pContent, int articeId,string urlAddress)
        {
            if (User.Identity.IsAuthenticated)
            {
                // urlAddress is only checked for being non-blank and is not stored.
                if (string.IsNullOrWhiteSpace(pContent) || string.IsNullOrWhiteSpace(urlAddress)) return Content("0"); 
                Model.comments myc = new Model.comments();
                myc.commentAId = articeId;
                myc.commentFrom = Html.readCookie("userId");
                myc.commentIP = Request.UserHostAddress;
                // A comment containing "www" or ".c" is saved with commentShow 0; all others get
                // 1.
                myc.commentShow = pContent.IndexOf("www") > -1 || pContent.IndexOf(".c") > -1 ? 0 : 1;
                myc.commentText = Html.InputText(pContent,2000);
                // The time is stored as a formatted text string, not as a DateTime.
                myc.commentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                myc.commentType = 0;
                _commentsDAL.insert(myc);
                return Content("1");
            }
            else
            {
                return Content("0");
            }
        }
        [ChildActionOnly]
        public ActionResult getSX(int Id, int categoryId)
        {
            // getMaxMin with 1 gives the previous-link article and with 0 the next-link one. A
            // blank title means there is no neighbour, and the arrow then shows an alert instead
            // of linking.
            Model.article myap = _articleDAL.getMaxMin(Id, categoryId, 1);
            Model.article myan = _articleDAL.getMaxMin(Id, categoryId, 0);
            string PrevPage = string.IsNullOrWhiteSpace(myap.articleTitle) ? "<a class=\"jt1\" href=\"#\" onclick=\"javascript:alert('没有了');\"><img src=\"/style/images/jt1.gif\" /></a>" : "<a class=\"jt1\" href=\"/bizhi/" + myap.Id + "\"><img src=\"/style/images/jt1.gif\" /></a> ";
            string NextPage = string.IsNullOrWhiteSpace(myan.articleTitle) ? "<a onclick=\"javascript:alert('没有了');\" class=\"jt2\" href=\"#\"><img src=\"/style/images/jt2.gif\" /></a>" : "<a class=\"jt2\" href=\"/bizhi/" + myan.Id + "\"><img src=\"/style/images/jt2.gif\" /></a>";
            ViewData["C"] = "<div class=\"sx\">" + PrevPage + " " + NextPage + "</div>";
            return PartialView();
        }
        public ActionResult setSate(int Id)
        {
            string cks = Request.UserHostAddress + "To" + Id.ToString();
            // The increment runs only when Html.readCookie throws. If the read succeeds the
            // request returns "-1" and leaves states unchanged.
            try
            {
                Html.readCookie(cks);
                return Content("-1");
            }
            catch
            {
                Model.article mya = _articleDAL.getById(Id);
                // Loads, increments and saves states, then sets the cookie so repeat calls take
                // the "-1" path.
                mya.states += 1;
                _articleDAL.update(mya);
                Html.setCookie(cks, "1");
                return Content(mya.states.ToString());
            }
        }
        public ActionResult getPublication()
        {
            return View();
        }
        /// <summary>
        /// 用户文章数
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public ActionResult getUserArticleCount(int userId)
        {
            // Category 0 and author userId, counting with the same flags as the listing pager.
            int x = _articleDAL.getqCount(0,1,userId,0);
            return Content(x.ToString());
        }
        /// <summary>
        /// 用户点击总数
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public ActionResult getUserArticleHits(int userId)
        {
            int x = _articleDAL.getHitCount(userId);
            return Content(x.ToString());
        }
        /// <summary>
        /// 用户名
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public ActionResult getUserName(int Id)
        {
            string s = _userInfoDAL.getById(Id).userName;
            // A blank user name becomes 无名氏 followed by the id.
            if (string.IsNullOrWhiteSpace(s)) s = "无名氏"+Id.ToString();
            return Content(s);
        }
        /// <summary>
        /// 用户头像
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public ActionResult getUserTx(int Id)
        {
            string s = _userInfoDAL.getById(Id).userTX;
            if (string.IsNullOrWhiteSpace(s)) s = "/style/images/notx.gif";
            return Content(s);
        }
        public ActionResult getUserTypeName(int Id)
        {
            string s = _userTypeDAL.getById(Id).TypeName;
            if(string.IsNullOrWhiteSpace(s))s="注册会员";
            return Content(s);
        }
        /// <summary>
        /// 关注列表
        /// </summary>
        /// <returns></returns>
        [ChildActionOnly]
        public ActionResult getNewsList()
        {
            // No authentication check here: the cookie must hold a numeric user id or int.Parse
            // throws.
            int myUserId = int.Parse(Html.readCookie("userId"));
            string s = _followDAL.getByUserId(myUserId).myFollow;
            // The user's own id is appended to the followed ids. Example: myFollow "3,7" and user
            // 5 give "3,7,5"; an empty list gives just "5".
            string usersBySort = string.IsNullOrEmpty(s) ? myUserId.ToString() : s + "," + myUserId.ToString();
            IList<Model.article> myal = _articleDAL.getListInAuthor(12, usersBySort);
            for (int i = 0; i < myal.Count; i++)
            {
                // Each of the 12 listed articles is reloaded in full by id, one service call per
                // item.
                myal[i] = _articleDAL.getById(myal[i].Id);
                if (myal[i].isShow == 0)
                {
                    // articleFrom is used here only to carry the link for the view. Unapproved
                    // articles (isShow 0) link to /Article/show/{id} and get a pending mark;
                    // approved ones link to /{categoryEname}/{id}.html.
                    myal[i].articleTitle += " (审核中)";
                    myal[i].articleFrom = "/Article/show/" + myal[i].Id ;
                }
                else
                {
                    myal[i].articleFrom = "/" + _articleCategoryDAL.getById(myal[i].articleCategoryId).categoryEname + "/" + myal[i].Id + ".html";
                }
            }
            return PartialView(myal);
        }
        /// <summary>
        /// 用户壁纸列表
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        [ChildActionOnly]
        public ActionResult getUserArticleList(int? Id, int? page)
        {
            // A missing or zero author renders nothing; otherwise 12 of that author's articles per
            // page.
            if (Id == 0 || Id == null) return Content("");
            ViewData["Id"] = Id ?? 0;
            IList<Model.article> myal = _articleDAL.getPicList(page ?? 0, 12, 0, 0, 1, Id ?? 0, "id");
            return PartialView(myal);
        }
        /// <summary>
        /// 用户中心分页
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public ActionResult getUserAPager(int? Id, int? page)
        {
            if (Id == 0 || Id == null) return Content("");
            int count = _articleDAL.getqCount(0, 1, Id ?? 0,0);
            // Uses 12 per page, matching getUserArticleList, and builds links through Html.qPage
            // rather than fPage2.
            ViewData["pager"] = Html.qPage("/user/?Id=" + Id + "&page=", count, 12, page ?? 0, "");
            return PartialView();
        }
        public ActionResult collect(string img)
        {
            // Anonymous users are sent to login. img must be an absolute http or https URL,
            // otherwise the result is 404.
            if (!User.Identity.IsAuthenticated) return RedirectToAction("Login", "Account");
            Uri uri;
            if (!Uri.TryCreate(img, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) return new HttpNotFoundResult();
            string foldername = "/upload/";
            foldername += Html.foldername();
            Html.checkOrCreateFloder(foldername);
            // The image is saved under /upload/ in a folder named by Html.foldername, which is
            // created if needed. The file name comes from Html.filename plus the extension that
            // ImageHelper.getEx takes from the source URL.
            string fullfilename = foldername + Html.filename() + ImageHelper.getEx(img);
            Html.saveImgByUrl(img, fullfilename);
            // The saved path is passed to the Article pub action so publishing can start from the
            // collected image.
            return RedirectToAction("pub", "Article", new { img = fullfilename });

        }
        #region 关注历史
        private bool isFans(int userId, int followUserId)
        {
            // A follow record with Id 0 means the user has none, so they follow no one.
            Model.follow myf = _followDAL.getByUserId(userId);
            if (myf.Id == 0) return false; 
                // Compares each comma-separated entry exactly with the id text. Clearing myFollow
                // afterwards changes only this loaded object, which is never saved here.
                string[] f = myf.myFollow.Split(',');
                myf.myFollow = "";
                for (int i = 0; i < f.Length; i++)
                    if (f[i] == followUserId.ToString())
                        return true;
                return false;
            
        }
        /// <summary>
        /// 是否关注
        /// </summary>
        /// <returns></returns>
        public ActionResult isFollow(int followUserId)
        {
            // Anonymous visitors always get "0"; the followed user's id goes to the view for the
            // follow button.
            if (!User.Identity.IsAuthenticated)
            {
                ViewData["isFollow"] = "0";
            }
            else
            {
                int userId = int.Parse(Html.readCookie("userId"));
                if (isFans(userId, followUserId))
                {
                    ViewData["isFollow"] = "1";
                }
                else
                {
                    ViewData["isFollow"] = "0";
                }
            }
            ViewData["Id"] = followUserId;
            return PartialView();
        }
        /// <summary>
        /// 粉丝数
        /// </summary>
        /// <returns></returns>
        public ActionResult getFans(int Id)
        {
            try
            {
                Model.follow myf = _followDAL.getByUserId(Id);
                // RemoveEmptyEntries makes "3,,7" count 2. Any exception, such as followMe being
                // null, returns "0".
                string[] f = myf.followMe.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                return Content(f.Count().ToString());
            }
            catch
            {
                return Content("0");
            }
        }
        public ActionResult addFollow(int followUserId)
        {
            if(!User.Identity.IsAuthenticated) return Content("0"); 
                int userId = int.Parse(Html.readCookie("userId"));
                // Following someone already followed returns "1" without writing anything.
                if (isFans(userId, followUserId)) return Content("1"); 
                Model.follow myf1 = _followDAL.getByUserId(userId);
                // Appending ",id" and then stripping a leading comma turns "" into "9" and "3"
                // into "3,9".
                myf1.myFollow += "," + followUserId.ToString();
                try
                {
                    if (myf1.myFollow.Substring(0, 1) == ",")
                        myf1.myFollow = myf1.myFollow.Substring(1, myf1.myFollow.Length - 1);
                }
                catch { }
                // An Id of 0 means no record yet, so a new one is inserted with an empty followMe;
                // otherwise the existing record is updated.
                if (myf1.Id == 0)
                {
                    myf1.followMe = "";
                    myf1.userId = userId;
                    _followDAL.insert(myf1);
                }
                else
                {
                    _followDAL.update(myf1);
                }
                // The followed user's followMe gets the follower's id the same way, so both sides
                // of the relation stay in step.
                Model.follow myf2 = _followDAL.getByUserId(followUserId);
                myf2.followMe += "," + userId.ToString();
                try
                {
                    if (myf2.followMe.Substring(0, 1) == ",")
                        myf2.followMe = myf2.followMe.Substring(1, myf2.followMe.Length - 1);
                }
                catch { }
                if (myf2.Id == 0)
                {
                    myf2.myFollow = "";
                    myf2.userId = followUserId;
                    _followDAL.insert(myf2);
                }
                else
                {
                    _followDAL.update(myf2);
                }
            return Content("1");
        }
        public ActionResult delFollow(int followUserId)
        {
            if (!User.Identity.IsAuthenticated) return Content("0"); 
                int userId = int.Parse(Html.readCookie("userId"));
                Model.follow myf11 = _followDAL.getByUserId(userId);
                // Rebuilds the list without the removed id, for example "3,9,7" without 9 gives
                // ",3,7" and then "3,7". An emptied list makes Substring throw, which is caught,
                // leaving "".
                string[] f = myf11.myFollow.Split(',');
                myf11.myFollow = "";
                for (int i = 0; i < f.Length; i++)
                    if (f[i] != followUserId.ToString()) myf11.myFollow+=","+f[i];
            try{
                if(myf11.myFollow.Substring(0,1)==",")
                    myf11.myFollow=myf11.myFollow.Substring(1, myf11.myFollow.Length -1);
                    }catch{}
                _followDAL.update(myf11);
                // Removes this user's id from the other user's followMe in the same way.
                Model.follow myf22 = _followDAL.getByUserId(followUserId);
                string[] f22 = myf22.followMe.Split(',');
                myf22.followMe = "";
                for (int i = 0; i < f22.Length; i++) 
                    if (f22[i] != userId.ToString()) myf22.followMe += "," + f22[i];
            try{
                if(myf22.followMe.Substring(0,1)==",")
                    myf22.followMe=myf22.followMe.Substring(1, myf22.followMe.Length -1);
                    }catch{}
                _followDAL.update(myf22);
            return Content("1");
        }
        /// <summary>
        /// 获赞数
        /// </summary>
        /// <returns></returns>
        public ActionResult getLikeCount(int userId)
        {
            // Returns the like total from the article service as text.
            return Content(_articleDAL.getLikeCount(userId).ToString());
        }
        /// <summary>
        /// 粉丝列表
        /// </summary>
        /// <returns></returns>
        public ActionResult getUserFans()
        {
            IList<Model.userInfo> myul = new List<Model.userInfo>();
            // Anonymous users get the partial with no model. Otherwise the fans' ids in followMe
            // are passed to getInId, and the follow record is fetched twice.
            if(!User.Identity.IsAuthenticated)return PartialView();
                int userId=int.Parse(Html.readCookie("userId"));
                if(!string.IsNullOrEmpty(_followDAL.getByUserId(userId).followMe))
                myul=_userInfoDAL.getInId(_followDAL.getByUserId(userId).followMe);
                return PartialView(myul); 
        }
        public ActionResult getUserFollow()
        {
            IList<Model.userInfo> myul = new List<Model.userInfo>();
            if (!User.Identity.IsAuthenticated) return PartialView();
            int userId = int.Parse(Html.readCookie("userId"));
            // Same as the fans list, but driven by myFollow, the users this user follows.
            if (!string.IsNullOrEmpty(_followDAL.getByUserId(userId).myFollow))
                myul = _userInfoDAL.getInId(_followDAL.getByUserId(userId).myFollow);
            return PartialView(myul);
        }
        #endregion
    }
}
