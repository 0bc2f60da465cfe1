/*
 * Runs the site's back office as one MVC controller: it adds, lists, edits and deletes article
 * categories, articles, comments, users, info pages, links, navigation entries and user types,
 * edits the site settings, writes static sitemap and RSS files, and manages the tag list and its
 * cache. Data-access services arrive through the constructor and are kept in readonly fields, so
 * each action only calls one or a few services and then renders a view, redirects to a listing, or
 * returns a small script that shows an alert and navigates. The entity actions follow a fixed
 * cycle: an add or edit action renders a form, the matching ex* action writes the posted object,
 * then it redirects to the manage* listing. Each paged listing has a *Pager partial that must use
 * the same page size and filter. The site-settings record with Id 1 is shared by the settings form
 * and thumbnail creation, and the cache keys "tags" and "tagsTime" are shared by tagList and
 * clearCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Model;
using dalnevo.Models;
using TextHelper;

namespace dalnevo.Controllers
{
    /// <summary>
    /// The Authorize attribute covers every action in the class. A request from any other user, or
    /// an anonymous one, gets an unauthorized result before the action body runs.
    /// </summary>
    [Authorize(Users="siteadmin")]
    public class AdminController : Controller
    {
        /// <summary>
        /// Injected data-access services, one per entity kind. They are assigned once in the
        /// constructor and only read afterwards, so the controller keeps no per-request state of
        /// its own.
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
        /// The cache service is used only by the tag actions: tagList reads the "tagsTime" entry
        /// and clearCache removes it together with "tags".
        /// </summary>
        private readonly CacheService.ICache _CacheDAL;

        /// <summary>
        /// There is no parameterless constructor, so MVC can build this controller only through a
        /// dependency resolver or controller factory that supplies all ten interfaces.
        /// </summary>
        public AdminController(IService.IarticleCategory articleCategoryDAL,
            IService.Iarticle articleDAL,
            IService.Icomments commentsDAL,
            IService.IuserInfo userinfoDAL,
            IService.IinfoPage infoPageDAL,
            IService.Iflink flinkDAL,
            IService.IsiteNav siteNavDAL,
            IService.IuserType userTypeDAL,
            IService.IsiteInfo siteInfoDAL,
            CacheService.ICache CacheDAL)
        {
            _articleCategoryDAL = articleCategoryDAL;
            _articleDAL = articleDAL;
            _commentsDAL = commentsDAL;
            _userInfoDAL = userinfoDAL;
            _infoPageDAL = infoPageDAL;
            _flinkDAL = flinkDAL;
            _siteNavDAL = siteNavDAL;
            _userTypeDAL = userTypeDAL;
            _siteInfoDAL = siteInfoDAL;

            _CacheDAL = CacheDAL;
        }

        /// <summary>
        /// The admin area has no landing page of its own, so /Admin sends the user to the public
        /// home page.
        /// </summary>
        public ActionResult Index()
        {
            return RedirectToAction("Index", "Home");
        }
        /// <summary>
        /// Renders its view with no model and no ViewData.
        /// </summary>
        public ActionResult ilynn()
        {
            return View();
        }


        /// <summary>
        /// 文章分类添加
        /// </summary>
        /// <returns></returns>
        public ActionResult addCategory()
        {
            return View();
        }

        /// <summary>
        /// 执行文章分类
        /// </summary>
        /// <returns></returns>
        public ActionResult exAddCategory(articleCategory o)
        {
            // The bound category is inserted as posted. No checks happen here, so any validation
            // or duplicate handling is up to the service.
            _articleCategoryDAL.Insert(o);

            return RedirectToAction("manageCategory");
        }

        /// <summary>
        /// 文章分类管理
        /// </summary>
        /// <returns></returns>
        public ActionResult manageCategory()
        {
            IList<articleCategory> list = _articleCategoryDAL.getAll();
            return View(list);
        }

        /// <summary>
        /// 删除文章分类
        /// </summary>
        /// <returns></returns>
        public ActionResult delCategory(int Id)
        {
            // Deletes by Id and returns to the listing. Any exception from del reaches the caller,
            // unlike the batch version below.
            _articleCategoryDAL.del(Id);

            return RedirectToAction("manageCategory");
        }
        /// <summary>
        /// Takes a comma-separated Id list from a multi-select form. For example, "3,7,x" deletes 3
        /// and 7, then "x" fails int.Parse and counts as one failure. A trailing comma adds an
        /// empty entry that also counts as a failure. A null Id throws in Split, which sits outside
        /// the try.
        /// </summary>
        public ActionResult delCategoryList(string Id)
        {
            string[] idList = Id.Split(',');
            int failed = 0;
            for (int i = 0; i < idList.Length; i++)
            {
                try
                {
                    _articleCategoryDAL.del(int.Parse(idList[i]));
                }
                catch
                {
                    failed++;
                }
            }

            // Deletions that succeeded are not rolled back. On any failure the script reports the
            // count and reloads the listing; only a fully clean run uses a normal redirect.
            if (failed > 0) return Content("<script>alert('有" + failed + "项删除失败！');window.location.href='/Admin/manageCategory';</script>");
            return RedirectToAction("manageCategory");
        }

        /// <summary>
        /// 编辑文章分类
        /// </summary>
        /// <returns></returns>
        public ActionResult editCategory(int Id)
        {
            // Loads the category for the edit form. The form posts to exEditCategory, which writes
            // the bound object back in full.
            articleCategory m = _articleCategoryDAL.getById(Id);
            return View(m);
        }
        /// <summary>
        /// 执行文章分类更新
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public ActionResult exEditCategory(articleCategory o)
        {
            _articleCategoryDAL.update(o);
            return RedirectToAction("manageCategory");
        }

        /// <summary>
        /// Returns the category name as plain text, which suits an AJAX lookup.
        /// </summary>
        public ContentResult getCategoryName(int Id)
        {
            return Content(_articleCategoryDAL.getById(Id).categoryName);
        }

        /// <summary>
        /// 创建缩略图
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        private string createThumbnai(string Text)
        {
            string imgSrc = ImageHelper.GetImgUrl(Text, _siteInfoDAL.getById(1).siteUrl);
            if (imgSrc == "error!" || string.IsNullOrWhiteSpace(imgSrc))
                return "";
            else
                return Html.imgServerCreateThumbnai(imgSrc);
        }



        /// <summary>
        /// 添加文章
        /// </summary>
        /// <returns></returns>
        public ActionResult addArticle()
        {
            // Builds the category dropdown, with the name as text and the Id as value. The view
            // reads it from ViewData["modelList"].
            IList<articleCategory> list = _articleCategoryDAL.getAll();
            List<SelectListItem> modelList = new List<SelectListItem>();
            foreach (var o in list)
            {
                modelList.Add(new SelectListItem { Text = o.categoryName, Value = o.Id.ToString() });
            }
            ViewData["modelList"] = modelList;


            return View();
        }
        /// <summary>
        /// 添加文章
        /// </summary>
        /// <returns></returns>
        [ValidateInput(false)]
        public ActionResult exAddArticle(articleModel a)
        {

            article m = new article();
            // A blank author name stores author Id 0. Any other name is resolved through
            // getByName, and its Id is used directly.
            m.articleAuthorId = string.IsNullOrWhiteSpace(a.articleAuthorName) ? 0 : _userInfoDAL.getByName(a.articleAuthorName).Id;
            m.articleCategoryId = a.articleCategoryId;
            // Null or empty text fields become "", so the stored article never holds a null
            // string.
            m.articleFrom = string.IsNullOrEmpty(a.articleFrom) ? "" : a.articleFrom;
            m.articleSummary = string.IsNullOrEmpty(a.articleSummary) ? "" : a.articleSummary;
            m.articleText = string.IsNullOrEmpty(a.articleText) ? "" : a.articleText;
            // A thumbnail typed into the form takes priority. Only when that field is empty is one
            // derived from the article body.
            m.articleThumbnails = string.IsNullOrEmpty(a.articleThumbnails) ? createThumbnai(a.articleText) : a.articleThumbnails;
            m.articleTitle = string.IsNullOrEmpty(a.articleTitle) ? "" : a.articleTitle;
            // The creation time is stored as a local-time string in "yyyy-MM-dd HH:mm:ss" form,
            // not as a DateTime.
            m.createTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The form's booleans become 1 or 0 integers. New articles always start with states 0.
            m.isShow = a.isShow ? 1 : 0;
            m.isTop = a.isTop ? 1 : 0;
            m.states = 0;
            _articleDAL.insert(m);
            return RedirectToAction("manageArticle");
        }
        /// <summary>
        /// 文章管理
        /// </summary>
        /// <returns></returns>
        public ActionResult manageArticle(int? page, string title)
        {
            // This page size must equal the one in articlePager, or the pager links will not line
            // up with the rows shown. A missing page becomes 0.
            int pageSize = 12;
            // The search title is echoed back through ViewData["tt"] so the search box keeps its
            // text between pages.
            ViewData["tt"] = title;
            IList<article> pageList = _articleDAL.getAll(page ?? 0, pageSize, title);
            return View(pageList);
        }
        /// <summary>
        /// 文章分页
        /// </summary>
        /// <returns></returns>
        public ActionResult articlePager(int? page, string title)
        {
            // Counts with the same title filter as manageArticle, so the page total matches the
            // filtered list.
            int rCount = _articleDAL.getCount(title);
            int pageSize = 12;
            // The pager base URL ends in "page=" and fPage appends each page number to it. The
            // title is carried along, so paging keeps the filter; a null title gives
            // "?title=&page=".
            ViewData["pager"] = Html.fPage("?title=" + title + "&page=", rCount, pageSize, page ?? 0, "");

            return PartialView();
        }



        /// <summary>
        /// 删除文章
        /// </summary>
        /// <returns></returns>
        public ActionResult delArticle(int Id)
        {
            _articleDAL.del(Id);
            return RedirectToAction("manageArticle");
        }
        /// <summary>
        /// Same batch-delete pattern as delCategoryList: each bad or failing Id adds one to the
        /// count, and the rest are still deleted.
        /// </summary>
        public ActionResult delArticleList(string Id)
        {
            string[] idList = Id.Split(',');
            int failed = 0;
            for (int i = 0; i < idList.Length; i++)
            {
                try
                {
                    _articleDAL.del(int.Parse(idList[i]));
                }
                catch
                {
                    failed++;
                }
            }
            if (failed > 0) return Content("<script>alert('有" + failed + "项删除失败！');window.location.href='/Admin/manageArticle';</script>");
            return RedirectToAction("manageArticle");

        }
        /// <summary>
        /// 编辑文章
        /// </summary>
        /// <returns></returns>
        public ActionResult editArticle(int Id)
        {
            // Loads the article and builds the category dropdown. The entry whose Id equals the
            // article's category is marked Selected, so the form opens on the current category.
            article m = _articleDAL.getById(Id);
            IList<articleCategory> list = _articleCategoryDAL.getAll();
            List<SelectListItem> modelList = new List<SelectListItem>();
            foreach (var o in list)
            {
                if (o.Id == m.articleCategoryId)
                {
                    modelList.Add(new SelectListItem { Text = o.categoryName, Value = o.Id.ToString(), Selected = true });
                }
                else
                {
                    modelList.Add(new SelectListItem { Text = o.categoryName, Value = o.Id.ToString() });
                }
            }
            ViewData["modelList"] = modelList;

            articleModel a = new articleModel();
            // The stored author Id is turned back into a user name for the form. An article saved
            // with a blank author has Id 0, and this lookup is still made for it.
            a.articleAuthorName = _userInfoDAL.getById(m.articleAuthorId).userName;
            a.articleCategoryId = m.articleCategoryId;
            a.articleFrom = m.articleFrom;
            a.articleSummary = m.articleSummary;
            a.articleText = m.articleText;
            a.articleThumbnails = m.articleThumbnails;
            a.articleTitle = m.articleTitle;
            a.createTime = m.createTime;
            a.Hits = m.Hits;
            a.Id = m.Id;
            // Stored 1 becomes true, and any other stored value becomes false.
            a.isShow = m.isShow == 1;
            a.isTop = m.isTop == 1;
            a.states = m.states;

            return View(a);

        }

        /// <summary>
        /// HTML is allowed in the posted body here too, as in exAddArticle.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult exUpdateArticle(articleModel a)
        {
            // The stored article is loaded first and then overwritten field by field. Fields not
            // assigned below, such as Hits, keep their stored values through the update.
            article m = _articleDAL.getById(a.Id);
            m.articleAuthorId = string.IsNullOrWhiteSpace(a.articleAuthorName) ? 0 : _userInfoDAL.getByName(a.articleAuthorName).Id;
            m.articleCategoryId = a.articleCategoryId;
            m.articleFrom = string.IsNullOrEmpty(a.articleFrom) ? "" : a.articleFrom;
            m.articleSummary = string.IsNullOrEmpty(a.articleSummary) ? "" : a.articleSummary;
            m.articleText = string.IsNullOrEmpty(a.articleText) ? "" : a.articleText;
            m.articleThumbnails = string.IsNullOrEmpty(a.articleThumbnails) ? createThumbnai(a.articleText) : a.articleThumbnails;
            m.articleTitle = string.IsNullOrEmpty(a.articleTitle) ? "" : a.articleTitle;
            // Unlike the add action, createTime and states come from the posted model rather than
            // being reset, so editing keeps them as the form sends them.
            m.createTime = a.createTime;
            m.isShow = a.isShow ? 1 : 0;
            m.isTop = a.isTop ? 1 : 0;
            m.states = a.states;
            _articleDAL.update(m);
            return RedirectToAction("manageArticle");

        }

        /// <summary>
        /// 管理评论
        /// </summary>
        /// <returns></returns>
        public ActionResult manageComment(int? page, int? AId)
        {
            // A missing page becomes 0 and a missing AId becomes 0 before the service call. The
            // last argument is always 0. The page size must match commentsPager.
            int pageSize = 12;
            IList<comments> pageList = _commentsDAL.getAll(page ?? 0, pageSize, AId ?? 0, 0);
            return View(pageList);
        }

        /// <summary>
        /// 评论分页
        /// </summary>
        /// <returns></returns>
        public ActionResult commentsPager(int? page)
        {
            // getCount() is called with no filter, and the generated links carry only the page
            // parameter.
            int rCount = _commentsDAL.getCount();
            int pageSize = 12;
            ViewData["pager"] = Html.fPage("?page=", rCount, pageSize, page ?? 0, "");

            return PartialView();
        }
        /// <summary>
        /// 删除评论
        /// </summary>
        /// <params name="Id"></params>
        /// <returns></returns>
        public ActionResult delComment(int Id)
        {
            _commentsDAL.del(Id);
            return RedirectToAction("manageComment");
        }
        /// <summary>
        /// Same batch-delete pattern as the other *List actions, reporting failures to the comment
        /// listing.
        /// </summary>
        public ActionResult delComments(string Id)
        {
            string[] idList = Id.Split(',');
            int failed = 0;
            for (int i = 0; i < idList.Length; i++)
            {
                try
                {
                    _commentsDAL.del(int.Parse(idList[i]));
                }
                catch
                {
                    failed++;
                }
            }
            if (failed > 0) return Content("<script>alert('有" + failed + "项删除失败！');window.location.href='/Admin/manageComment';</script>");
            return RedirectToAction("manageComment");
        }
        /// <summary>
        /// 评论审核
        /// </summary>
        /// <returns></returns>
        public ActionResult commentSH(int Id)
        {
            // Passes the comment Id to the service's commentSH and returns to the comment list.
            // What changes on the comment is decided inside the service.
            _commentsDAL.commentSH(Id);
            return RedirectToAction("manageComment");
        }

        /// <summary>
        /// 管理用户
        /// </summary>
        /// <returns></returns>
        public ActionResult manageUser(int? page, string userName)
        {
            // Same paging pattern as manageArticle, with the user name as the filter and echoed
            // through ViewData["tt"].
            ViewData["tt"] = userName;
            int pageSize = 12;
            IList<userInfo> list = _userInfoDAL.getAll(page ?? 0, pageSize, userName);
            return View(list);
        }
        /// <summary>
        /// 用户分页
        /// </summary>
        /// <returns></returns>
        public ActionResult userPager(int? page, string userName)
        {
            // Counts with the same userName filter, so the page total matches manageUser.
            int rCount = _userInfoDAL.getCount(userName);
            int pageSize = 12;
            ViewData["pager"] = Html.fPage("?userName=" + userName + "&page=", rCount, pageSize, page ?? 0, "");

            return PartialView();
        }

        /// <summary>
        /// 添加用户
        /// </summary>
        /// <returns></returns>
        public ActionResult addUser()
        {
            // Sex options map to stored values 0 and 1. editUser expects the same coding.
            List<SelectListItem> modelList = new List<SelectListItem>();
            modelList.Add(new SelectListItem { Value = "0", Text = "男" });
            modelList.Add(new SelectListItem { Value = "1", Text = "女" });
            ViewData["sex"] = modelList;
            List<SelectListItem> modelListType = new List<SelectListItem>();
            // The first type option has value 0, meaning no type. Real types follow with their own
            // Ids, so userType 0 stands for a user without a type.
            modelListType.Add(new SelectListItem { Value = "0", Text = "暂无身份" });
            IList<userType> listType = _userTypeDAL.getAll();
            for (int i = 0; i < listType.Count; i++)
            {
                modelListType.Add(new SelectListItem { Value = listType[i].Id.ToString(), Text = listType[i].TypeName });
            }
            ViewData["type"] = modelListType;
            return View();

        }
        /// <summary>
        /// 添加用户
        /// </summary>
        /// <returns></returns>
        [ValidateInput(false)]
        public ActionResult exAddUser(userInfo o)
        {
            // Blank birthday, signature and QQ fields become "" so nulls are not inserted.
            if (string.IsNullOrWhiteSpace(o.userBrithday))
                o.userBrithday = "";
            if (string.IsNullOrWhiteSpace(o.userQM))
                o.userQM = "";
            if (string.IsNullOrWhiteSpace(o.userQQ))
                o.userQQ = "";
            // Users created here get a fixed openId of "0" and an empty avatar.
            o.userOpenId = "0";
            o.userTX = "";
            // Only the MD5 hash from Html.MD5 is stored. exUpdatePwd and exUpdateUser depend on
            // this by hashing input before comparing or saving.
            o.userPassword = Html.MD5(o.userPassword);
            _userInfoDAL.insert(o);
            return RedirectToAction("manageUser");

        }
        /// <summary>
        /// 删除用户
        /// </summary>
        /// <params name="Id"></params>
        /// <returns></returns>
        public ActionResult delUser(int Id)
        {
            _userInfoDAL.del(Id);
            return RedirectToAction("manageUser");
        }
        /// <summary>
        /// Same batch-delete pattern, reporting failures to the user listing.
        /// </summary>
        public ActionResult delUserList(string Id)
        {
            string[] idList = Id.Split(',');
            int failed = 0;
            for (int i = 0; i < idList.Length; i++)
            {
                try
                {
                    _userInfoDAL.del(int.Parse(idList[i]));
                }
                catch
                {
                    failed++;
                }
            }
            if (failed > 0) return Content("<script>alert('有" + failed + "项删除失败！');window.location.href='/Admin/manageUser';</script>");
            return RedirectToAction("manageUser");
        }



        /// <summary>
        /// Updates my PWD.
        /// </summary>
        /// <returns></returns>
        public ActionResult updateMyPwd()
        {
            return View();
        }

        /// <summary>
        /// 执行修改密码操作.
        /// </summary>
        /// <params name="o">The oldpwd.</params>
        /// <returns></returns>
        public ActionResult exUpdatePwd(changePwd o)
        {
            // The checks run in order: bound-model validity, then a match between the two new
            // passwords, then the old password. Each failure returns its own alert script and
            // saves nothing.
            if (ModelState.IsValid)
            {
                if (o.newpwd != o.newpwd2)
                {
                    return Content("<script>alert('两次新密码不一致！');window.location.href='/Admin/updateMyPwd/';</script>");
                }
                // The current user is found from the "userId" cookie rather than the authenticated
                // name. int.Parse throws if that value is not an integer.
                userInfo userM = _userInfoDAL.getById(int.Parse(Html.readCookie("userId")));
                // The old password is checked by hashing the input the same way as at creation and
                // comparing the hashes.
                if (Html.MD5(o.oldpwd) != userM.userPassword)
                {
                    return Content("<script>alert('旧密码错误！');window.location.href='/Admin/updateMyPwd/';</script>");
                }
                // newpwd2 is hashed, which is safe to use because the earlier check proved it
                // equals newpwd.
                userM.userPassword = Html.MD5(o.newpwd2);
                _userInfoDAL.update(userM);
                return Content("<script>alert('密码修改成功！');window.location.href='/Admin/updateMyPwd/';</script>");
            }
            else
            {
                return Content("<script>alert('数据不完整！');window.location.href='/Admin/updateMyPwd/';</script>");
            }

        }


        /// <summary>
        /// 编辑用户
        /// </summary>
        /// <returns></returns>
        public ActionResult editUser(int Id)
        {
            userInfo m = _userInfoDAL.getById(Id);

            List<SelectListItem> modelList = new List<SelectListItem>();
            // A userSex of 0 selects the first option. Any other value selects the second.
            if (m.userSex == 0)
            {
                modelList.Add(new SelectListItem { Value = "0", Text = "男", Selected = true });
                modelList.Add(new SelectListItem { Value = "1", Text = "女" });
            }
            else
            {
                modelList.Add(new SelectListItem { Value = "0", Text = "男" });
                modelList.Add(new SelectListItem { Value = "1", Text = "女", Selected = true });
            }
            ViewData["sex"] = modelList;
            List<SelectListItem> modelListType = new List<SelectListItem>();
            modelListType.Add(new SelectListItem { Value = "0", Text = "暂无身份" });
            IList<userType> listType = _userTypeDAL.getAll();
            for (int i = 0; i < listType.Count; i++)
            {
                // Only a type whose Id equals the user's userType is marked Selected. For a
                // userType of 0, or one pointing at a deleted type, no type is selected and the
                // no-type option shows first.
                if (listType[i].Id == m.userType)
                {
                    modelListType.Add(new SelectListItem { Value = listType[i].Id.ToString(), Text = listType[i].TypeName, Selected = true });
                }
                else
                {
                    modelListType.Add(new SelectListItem { Value = listType[i].Id.ToString(), Text = listType[i].TypeName });
                }
            }
            ViewData["type"] = modelListType;

            return View(m);

        }
        /// <summary>
        /// 执行用户更新
        /// </summary>
        /// <returns></returns>
        public ActionResult exUpdateUser(userInfo o)
        {
            // Blank optional fields are normalised to "" as in exAddUser.
            if (string.IsNullOrWhiteSpace(o.userBrithday))
                o.userBrithday = "";
            if (string.IsNullOrWhiteSpace(o.userQM))
                o.userQM = "";
            if (string.IsNullOrWhiteSpace(o.userQQ))
                o.userQQ = "";
            userInfo m = _userInfoDAL.getById(o.Id);
            // An empty password field means keep the current one: the stored hash is copied over.
            // A non-empty entry is hashed like a new password.
            if (string.IsNullOrEmpty(o.userPassword))
            {
                o.userPassword = m.userPassword;
            }
            else
            {
                o.userPassword = Html.MD5(o.userPassword);
            }
            // The avatar and openId are always copied from the stored record, so this form cannot
            // change them.
            o.userTX = m.userTX;
            o.userOpenId = m.userOpenId;
            _userInfoDAL.update(o);
            return RedirectToAction("manageUser");

        }

        /// <summary>
        /// 添加页面
        /// </summary>
        /// <returns></returns>
        public ActionResult addPage()
        {
            return View();
        }
        /// <summary>
        /// 执行页面添加
        /// </summary>
        /// <returns></returns>
        [ValidateInput(false)]
        public ActionResult exAddPage(infoPage o)
        {
            // The page is inserted exactly as posted. Request validation is off so its content may
            // hold HTML.
            _infoPageDAL.insert(o);
            return RedirectToAction("managePage");

        }
        /// <summary>
        /// 管理页面
        /// </summary>
        /// <returns></returns>
        public ActionResult managePage()
        {
            // Lists every info page without paging.
            IList<infoPage> pageList = _infoPageDAL.getAll();
            return View(pageList);
        }

        /// <summary>
        /// 删除页面
        /// </summary>
        /// <returns></returns>
        public ActionResult delPage(int Id)
        {
            _infoPageDAL.del(Id);
            return RedirectToAction("managePage");
        }
        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public ActionResult delPageList(string Id)
        {
            // Same batch-delete pattern, reporting failures to the page listing.
            string[] idList = Id.Split(',');
            int failed = 0;
            for (int i = 0; i < idList.Length; i++)
            {
                try
                {
                    _infoPageDAL.del(int.Parse(idList[i]));
                }
                catch
                {
                    failed++;
                }
            }
            if (failed > 0) return Content("<script>alert('有" + failed + "项删除失败！');window.location.href='/Admin/managePage';</script>");
            return RedirectToAction("managePage");

        }
        /// <summary>
        /// 编辑页面
        /// </summary>
        /// <returns></returns>
        public ActionResult editPage(int Id)
        {
            infoPage m = _infoPageDAL.getById(Id);
            return View(m);


        }

        /// <summary>
        /// The posted object goes straight to update, without loading the stored record first as
        /// exUpdateArticle does.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult exUpdatePage(infoPage o)
        {
            _infoPageDAL.update(o);
            return RedirectToAction("managePage");

        }


        #region 友情链接代码

        /// <summary>
        /// 添加友情链接
        /// </summary>
        /// <returns></returns>
        public ActionResult addLink()
        {
            return View();
        }
        /// <summary>
        /// Links, navigation entries and user types below use the same add, manage, edit and delete
        /// cycle, each passing the bound object straight to its service.
        /// </summary>
        public ActionResult exAddLink(flink o)
        {
            _flinkDAL.insert(o);
            return RedirectToAction("manageLink");
        }

        /// <summary>
        /// 管理友情链接
        /// </summary>
        /// <returns></returns>
        public ActionResult manageLink()
        {
            IList<flink> list = _flinkDAL.getAll();
            return View(list);

        }
        public ActionResult delLink(int Id)
        {
            _flinkDAL.del(Id);
            return RedirectToAction("manageLink");
        }
        /// <summary>
        /// Same batch-delete pattern, reporting failures to the link listing.
        /// </summary>
        public ActionResult delLinkList(string Id)
        {
            string[] idList = Id.Split(',');
            int failed = 0;
            for (int i = 0; i < idList.Length; i++)
            {
                try
                {
                    _flinkDAL.del(int.Parse(idList[i]));
                }
                catch
                {
                    failed++;
                }
            }
            if (failed > 0) return Content("<script>alert('有" + failed + "项删除失败！');window.location.href='/Admin/manageLink';</script>");
            return RedirectToAction("manageLink");

        }
        /// <summary>
        /// 编辑友情链接
        /// </summary>
        /// <returns></returns>
        public ActionResult editLink(int Id)
        {
            flink m = _flinkDAL.getById(Id);
            return View(m);


        }
        public ActionResult exUpdateLink(flink o)
        {
            _flinkDAL.update(o);
            return RedirectToAction("manageLink");

        }


        #endregion

        #region 站点导航栏

        /// <summary>
        /// 添加导航
        /// </summary>
        /// <returns></returns>
        public ActionResult addNav()
        {
            return View();
        }
        /// <summary>
        /// Inserts the navigation entry as posted and returns to its listing.
        /// </summary>
        public ActionResult exAddNav(siteNav o)
        {
            _siteNavDAL.insert(o);
            return RedirectToAction("manageNav");
        }

        /// <summary>
        /// 管理导航
        /// </summary>
        /// <returns></returns>
        public ActionResult manageNav()
        {
            IList<siteNav> list = _siteNavDAL.getAll();
            return View(list);

        }
        public ActionResult delNav(int Id)
        {
            _siteNavDAL.del(Id);
            return RedirectToAction("manageNav");
        }
        /// <summary>
        /// Same batch-delete pattern, reporting failures to the navigation listing.
        /// </summary>
        public ActionResult delNavList(string Id)
        {
            string[] idList = Id.Split(',');
            int failed = 0;
            for (int i = 0; i < idList.Length; i++)
            {
                try
                {
                    _siteNavDAL.del(int.Parse(idList[i]));
                }
                catch
                {
                    failed++;
                }
            }
            if (failed > 0) return Content("<script>alert('有" + failed + "项删除失败！');window.location.href='/Admin/manageNav';</script>");
            return RedirectToAction("manageNav");

        }
        /// <summary>
        /// 编辑导航
        /// </summary>
        /// <returns></returns>
        public ActionResult editNav(int Id)
        {
            siteNav m = _siteNavDAL.getById(Id);
            return View(m);


        }
        public ActionResult exUpdateNav(siteNav o)
        {
            _siteNavDAL.update(o);
            return RedirectToAction("manageNav");

        }


        #endregion

        #region 用户身份管理

        /// <summary>
        /// setting a userType
        /// </summary>
        /// <returns></returns>
        public ActionResult addUserType()
        {
            return View();
        }
        //do setting
        public ActionResult exAddUserType(userType o)
        {
            // Inserts the type as posted. Its new Id becomes an option in the user forms' type
            // dropdowns.
            _userTypeDAL.insert(o);
            return RedirectToAction("manageUserType");
        }

        /// <summary>
        /// 管理 身份
        /// </summary>
        /// <returns></returns>
        public ActionResult manageUserType()
        {
            IList<userType> list = _userTypeDAL.getAll();
            return View(list);

        }
        /// <summary>
        /// Deletes a single type; there is no batch version. Users still holding that Id then show
        /// no selected type in editUser.
        /// </summary>
        public ActionResult delUserType(int Id)
        {
            _userTypeDAL.del(Id);
            return RedirectToAction("manageUserType");
        }
        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        public ActionResult editUserType(int Id)
        {
            userType m = _userTypeDAL.getById(Id);
            return View(m);


        }
        //do edit
        public ActionResult exUpdateUserType(userType o)
        {
            _userTypeDAL.update(o);
            return RedirectToAction("manageUserType");

        }


        #endregion

        #region 站点管理

        /// <summary>
        /// With no settings rows the form opens empty. Otherwise it loads the record with Id 1,
        /// which is the record the rest of the controller reads.
        /// </summary>
        public ActionResult setSiteInfo()
        {
            IList<siteInfo> list = _siteInfoDAL.getAll();
            if (list.Count < 1)
            {
                return View();
            }
            else
            {
                return View(_siteInfoDAL.getById(1));
            }
        }

        [ValidateInput(false)]
        public ActionResult updateSetSiteInfo(siteInfo o)
        {

            // All six fields must be non-blank, so a single blank field rejects the save.
            // history.back() returns to the form without reloading it.
            if (!(!string.IsNullOrWhiteSpace(o.siteCopyRight) && !string.IsNullOrWhiteSpace(o.siteDesption) && !string.IsNullOrWhiteSpace(o.siteKeywords) && !string.IsNullOrWhiteSpace(o.siteName) && !string.IsNullOrWhiteSpace(o.siteTitle) && !string.IsNullOrWhiteSpace(o.siteUrl)))
                return Content("<script>alert('请将信息填写完整！');window.history.back();</script>");
            IList<siteInfo> list = _siteInfoDAL.getAll();
            // The first save inserts. Later saves force Id 1 and update, so one settings record is
            // kept and reused.
            if (list.Count < 1)
            {
                _siteInfoDAL.insert(o);
            }
            else
            {
                o.Id = 1;
                _siteInfoDAL.update(o);
            }

            return Content("<script>alert('更新成功！');window.location.href='/Admin/setSiteInfo';</script>");

        }
        #endregion

        #region 站点地图/缓存更新

        /// <summary>
        /// sitemap 创建
        /// </summary>
        /// <returns></returns>
        public ActionResult createSitemap()
        {
            // str collects the output of each file write, and the view shows it as a status
            // report.
            string str = "";
            int count = _articleDAL.getqCount(0, 1, 0, 0);

            string indexContent = "";
            IList<article> list = null;
            // Articles are written in batches of 500. For example, 1203 articles give ceil(2.406)
            // = 3 sitemap pages, numbered 0, 1 and 2. With 0 articles no page is written, but the
            // index page still is.
            int pageMax = (int)Math.Ceiling(count / 500.0);
            for (int j = 0; j < pageMax; j++)//分出多个地图页
            {
                // The batch size here must equal the 500 used to compute pageMax, or some articles
                // would be skipped or repeated.
                list = _articleDAL.getTextList(j, 500, 0, 0, 1, 0, "id");
                string arContent = "";
                string arXmlContent = "";
                for (int i = 0; i < list.Count; i++)
                {
                    // Each article's URL is built as /{articleFrom}/{Id}.html, so articleFrom
                    // serves as the folder name both here and in the XML and RSS links.
                    arContent = arContent + "<li><a href=\"/" + list[i].articleFrom + "/" + list[i].Id + ".html\">" + Html.getTitleS(list[i].articleTitle) + "</a></li>";
                    // The XML entry uses an absolute URL on the site's fixed host, while the HTML
                    // list uses a root-relative link.
                    arXmlContent += "<url>\n<loc>http://www.photosite.example/" + list[i].articleFrom + "/" + list[i].Id + ".html</loc></url>\n";
                }
                // Index links are joined with trailing commas and split apart later. For 2 sitemap
                // pages this makes 4 links plus an empty last piece.
                indexContent += "<a href=\"/sitemap/" + j + ".html\">HTML地图页" + j + "</a>,";
                indexContent += "<a href=\"/sitemap/" + j + ".xml\">XML地图页" + j + "</a>,";

                // Each HTML page is built by filling the {$title$} and {$content$} placeholders of
                // the sitemap template. It is then written to /sitemap/{j}.html.
                string temp = Html.readTemplt("/style/templet/sitemap.html");
                temp = temp.Replace("{$title$}", "HTML地图页"+j);
                temp = temp.Replace("{$content$}", arContent);
                str += Html.outputHTML(temp, "/sitemap/" + j + ".html");
                str += "<br/>";
                //xml


                arXmlContent = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<urlset xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\">\n" + arXmlContent;
                // With the XML header and opening urlset prepended just above, closing it here
                // gives a complete sitemaps.org document for this batch.
                arXmlContent += "</urlset>";
                str += Html.outputHTML(arXmlContent, "/sitemap/" + j + ".xml");
                str += "<br/>";
            }
            // The loop stops one short because the last piece after the trailing comma is empty.
            // With 5 pieces, 4 list items are made.
            string[] ics = indexContent.Split(',');
            string ics2 = "";
            for (int i = 0; i < ics.Length - 1; i++)
            {
                ics2 = ics2 + "<li>" + ics[i] + "</li>\n";
            }
            // Category links point to /{categoryEname}/ folders, and the display text is the
            // category name.
            IList<articleCategory> cList = _articleCategoryDAL.getAll();
            string iCon = "";
            for (int i = 0; i < cList.Count; i++)
            {
                iCon = iCon + "<li><a href=\"/" + cList[i].categoryEname + "/\">" + cList[i].categoryName + "</a></li>\n";
            }
            // The index page fills two function-style placeholders, one for the category list and
            // one for the sitemap page links. It is written to /sitemap/index.html.
            string temp2 = Html.readTemplt("/style/templet/sitemaphome.html");
            temp2 = temp2.Replace("{$siteMapClassList()$}", iCon);
            temp2 = temp2.Replace("{$siteMapContentList()$}", ics2);
            str += Html.outputHTML(temp2, "/sitemap/index.html");
            str += "<br/>";
            ViewData["msg"] = str;
            return View();

        }
        /// <summary>
        /// 创建Rss
        /// </summary>
        /// <returns></returns>
        public ActionResult crateRss()
        {
            // The feed holds the first 50 articles returned by getTextList with the same arguments
            // as the sitemap, apart from the batch size.
            IList<article> list = _articleDAL.getTextList(0, 50, 0, 0, 1, 0, "id");

            string rss = "<rss version=\"2.0\">\n";
            rss += "<channel>\n";
            rss += "<title>最新图片-图片网</title>\n";
            rss += "<link>http://www.photosite.example</link>\n";
            rss += "<description>最新图片分享，唯美意境，个性可爱，生活感悟，关于时光，关于青春，关于快乐，关于幸福，关于忧伤。</description>\n";
            for (int i = 0; i < list.Count; i++)
            {
                rss += "<item>\n";
                rss += "<title>" + Html.getTitleS(list[i].articleTitle) + "</title>\n";
                rss += "<link>http://www.photosite.example/" + list[i].articleFrom + "/" + list[i].Id + ".html</link>\n";
                // The description is the body with tags stripped by ParseTags, cut down by
                // getLengthStr, with "..." appended.
                rss += "<description>" + Html.getLengthStr(Html.ParseTags(list[i].articleText)) + "...</description>\n";
                rss += "</item>\n";
            }

            rss += "</channel>\n";
            rss += " </rss>\n";
            // The finished RSS 2.0 text is written to /Feed/Rss.xml, and the result of the write
            // is shown in the view.
            ViewData["msg"] = Html.outputHTML(rss, "/Feed/Rss.xml");
            return View();
        }

        /// <summary>
        /// 标签显示
        /// </summary>
        /// <returns></returns>
        public ActionResult tagList()
        {
            IList<tag> tagList = new List<tag>();
            // All tags come back as one comma-separated string. Splitting and then skipping
            // repeats keeps the first-seen order; for example, "a,b,a" becomes a and b.
            string allTags = _articleDAL.getTags();
            string[] splitTags = allTags.Split(',');
            List<string> listTags = new List<string>();
            foreach (string stt in splitTags)
            {
                if (!listTags.Contains(stt))
                    listTags.Add(stt);

            }

            foreach (string st in listTags)
            {
                tag t = new tag();
                t.tagText = st;
                // Tags get no link here; the list is only for display and deletion.
                t.tagLink = "";
                tagList.Add(t);
            }

            string cacheTime="";
            // Any exception from the cache lookup or its ToString is caught, and placeholder text
            // is shown instead of the cache time.
            try
            {
                cacheTime = _CacheDAL.Get("tagsTime").ToString();
            }
            catch
            {
                cacheTime = "更新中...";
            }
      
            ViewData["cacheTime"] = cacheTime;
            // Returned as a partial view, so it is meant to sit inside another page. delTag and
            // clearCache both send the browser back here.
            return PartialView(tagList);


        }
        /// <summary>
        /// 标签删除
        /// </summary>
        /// <returns></returns>
        public ActionResult delTag(string tag)
        {
            // The tag is first passed through Html.InputText with the argument 100, and the result
            // is what delTags receives.
            tag = TextHelper.Html.InputText(tag, 100);
            _articleDAL.delTags(tag);
            return RedirectToAction("tagList");
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        /// <returns></returns>
        public ActionResult clearCache()
        {
            // Both entries are removed together, so this action never leaves the tag data and its
            // timestamp out of step.
            _CacheDAL.Delete("tags");
            _CacheDAL.Delete("tagsTime");
            return RedirectToAction("tagList");
        }
        #endregion

    }
}
