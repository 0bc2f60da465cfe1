/*
 * Serves article pages: keyword search, a login-gated detail view, the publish form, and saving a
 * submitted post with a generated thumbnail. pub fills the form's category list and image value.
 * setContent turns image and description lists joined by "$s,h,w$" into centred HTML in one of
 * three layouts. rPost stores a new article from form fields passed through Html.InputText. imgCut
 * produces resized copies of an article's image, named after their size, and reuses any copy that
 * already exists.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using IService;
using Model;
using TextHelper;
using dalnevo.Models;

namespace dalnevo.Controllers
{
    public class ArticleController : Controller
    {
        private readonly IarticleCategory _articleCategoryDAL;
        private readonly Iarticle _articleDAL;
        /// <summary>
        /// Category and article data access are both supplied through the constructor and kept for
        /// every action.
        /// </summary>
        public ArticleController(IarticleCategory articleCategoryDAL, Iarticle articleDAL)
        {
            _articleCategoryDAL = articleCategoryDAL;
            _articleDAL = articleDAL;
        }

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult sSearch()
        {
            return PartialView();
        }
        /// <summary>
        /// The keyword goes through Html.InputText with limit 20 both for the page title and for
        /// the query, which passes 0 and 50. Invalid model state answers with a script alert that
        /// sends the browser back, not with a view.
        /// </summary>
        public ActionResult rSearch(search model)
        {
            if (ModelState.IsValid)
            {
                ViewBag.Title = Html.InputText(model.kw, 20) + "的搜索结果 - 纯白网";
                IList<article> articles = _articleDAL.getAll(0, 50, Html.InputText(model.kw, 20));
                return View(articles);
            }
            return Content("<script>alert('提交数据有错误！！');window.history.back();</script>");
        }
        /// <summary>
        /// Anonymous users are redirected before any lookup. A missing article is detected by a
        /// zero Id rather than null, and hits are only incremented when the article is found.
        /// </summary>
        public ActionResult show(int Id)
        {
            if (!User.Identity.IsAuthenticated)
                return RedirectToAction("Login", "Account");
            article _article = _articleDAL.getById(Id);
            if (_article.Id == 0)
            {
                return new HttpNotFoundResult();
            }
            else {
                _articleDAL.updateHits(Id);
                return View(_article);
            }
        }

        public ActionResult pub( string img)
        {
            if (User.Identity.IsAuthenticated)
            {
                List<SelectListItem> type2 = new List<SelectListItem>();
                type2.Add(new SelectListItem
                {
                    Value = "0",
                    Text = "请选择分类"
                });
                IList<articleCategory> articleCategorys = _articleCategoryDAL.getAll();
                for (int i = 0; i < articleCategorys.Count; i++)
                {
                    type2.Add(new SelectListItem
                    {
                        Value = articleCategorys[i].Id.ToString(),
                        Text = articleCategorys[i].categoryName
                    });
                }
                ViewData["img"] = "0";
                if (img != null)
                {
                    if (img.IndexOf("http://") < 0) ViewData["img"] = img;
                }
                ViewData["type2"] = type2;
                return View();
            }
            else
            {
                return Content("<script>alert('发布图片，请先登录！');window.location.href='/Account/Login';</script>");
            }
        }
        /// <summary>
        /// Both lists are split on "$s,h,w$" and the loops stop before the last piece, so a
        /// trailing delimiter is expected. For example, "a.jpg$s,h,w$b.jpg$s,h,w$" gives two
        /// images. Descriptions pair with images by index, and a missing one becomes "". A pType
        /// other than "0", "1" or "2" returns "", and an image whose markup throws is skipped.
        /// </summary>
        public string setContent(string pType, string dess2, string imgs2) {
            string _content = "";
            string[] imgs = imgs2.Split(new string[] { "$s,h,w$" }, StringSplitOptions.None);
            string[] dess = dess2.Split(new string[] { "$s,h,w$" }, StringSplitOptions.None);
            if (pType == "0")
            {
                for (int i = 0; i < imgs.Length - 1; i++)
                {
                    try
                    {
                        _content += "<p style=\"text-align:center;\"><img onload=\"checkWidth(this);\" src=\"" + HttpUtility.HtmlAttributeEncode(imgs[i]) + "\" /></p><p style=\"text-align:center;\">" + Html.InputText(i < dess.Length ? dess[i] : "", 500) + "</p>";
                    }
                    catch
                    {
                    }
                }
            }
            if (pType == "1")
            {
                // Groups images two per paragraph: an odd cc opens a paragraph and an even cc
                // closes it. The Replace then drops the spacer left before each "</p>".
                int cc = 1;
                for (int i = 0; i < imgs.Length - 1; i++)
                {
                    try
                    {
                        if (cc == 1 || cc % 2 != 0) _content += "<p style=\"text-align:center;\">";
                        _content += "<img onload=\"checkWidth(this);\" src=\"" + HttpUtility.HtmlAttributeEncode(imgs[i]) + "\" />&nbsp;";
                        if (cc % 2 == 0) _content += "</p>";
                        _content = _content.Replace("&nbsp;</p>", "</p>");
                    }
                    catch
                    {
                    }
                    cc++;
                }
            }
            // Each image links to itself in a new tab and is drawn 550 pixels wide.
            if (pType == "2")
            {
                for (int i = 0; i < imgs.Length - 1; i++)
                {
                    try
                    {
                        _content += "<p style=\"text-align:center;\"><a href=\"" + HttpUtility.HtmlAttributeEncode(imgs[i]) + "\" target=\"_blank\"><img onload=\"checkWidth(this);\" style=\"width:550px;\" src=\"" + HttpUtility.HtmlAttributeEncode(imgs[i]) + "\" /></a></p><p style=\"text-align:center;\">" + Html.InputText(i < dess.Length ? dess[i] : "", 500) + "</p>";
                    }
                    catch
                    {
                    }
                }
            }
            return _content;
        }

        /// <summary>
        /// The author comes from the "userId" cookie and the category from c_keywords, both parsed
        /// as int. A parse failure, like any other exception, lands in the outer catch, which
        /// returns the error message as text. New articles start with isShow 0 and Hits 10.
        /// </summary>
        public ActionResult rPost(opost post)
        {
            if (User.Identity.IsAuthenticated)
            {
                try
                {
                    // Normalises a null or blank description to "" before it reaches
                    // Html.InputText.
                    if (string.IsNullOrWhiteSpace(post.c_alldes)) post.c_alldes = "";

                    article _article = new article();
                    _article.articleAuthorId = int.Parse(Html.readCookie("userId"));
                    _article.createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    _article.articleText = Html.InputText(post.c_alldes, 1000);
                    _article.articleTitle = Html.InputText(post.c_Title, 200);
                    // Full-width commas become ASCII commas and the list delimiter is removed from
                    // the summary.
                    _article.articleSummary = Html.InputText(post.c_desption.Replace("，", ",").Replace("$s,h,w$", ""), 200);
                    _article.isShow = 0;
                    _article.articleCategoryId = int.Parse(post.c_keywords);
                    _article.articleFrom = Html.InputText(post.c_Img.Replace("$s,h,w$", ""), 2000);
                    _article.articleThumbnails = "";
                    // The thumbnail goes under "/upload/" plus Html.foldername(), with a new file
                    // name and the source image's extension.
                    string _path = "/upload/";
                    _path += Html.foldername();
                    Html.checkOrCreateFloder(_path);
                    string _FileThumbnails = _path + Html.filename() + ImageHelper.getEx(_article.articleFrom);
                    // Rethrowing means a failed thumbnail reaches the outer catch, so nothing is
                    // inserted.
                    try
                    {
                        ImageHelper.MakeThumbnail(Server.MapPath(_article.articleFrom), Server.MapPath(_FileThumbnails), 500, 0, "W");
                        _article.articleThumbnails = _FileThumbnails;
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                    _article.isTop = 0;
                    _article.states = 0;
                    _article.Hits = 10;
                    _articleDAL.insert(_article);
                    return Content("<script>alert('文章发布成功！');window.location.href='/Account/Set';</script>");
                }
                catch (Exception e1)
                {
                    return Content("出错，您可以将以下信息发送给我们，我们将尽快修复！<br/>错误信息：<br/>" + e1.Message);
                }
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
        }
        public ActionResult imgCut(int Id,string w,string h) {
            string imgPath = _articleDAL.getById(Id).articleFrom;
            int iw, ih;
            // Returns not found when the article has no image, or when either size is not an
            // integer of at least 1.
            if (string.IsNullOrEmpty(imgPath) || !int.TryParse(w, out iw) || !int.TryParse(h, out ih) || iw < 1 || ih < 1) return new HttpNotFoundResult();
            // Inserts the size before every ".", so "/upload/a.jpg" with 100 and 80 becomes
            // "/upload/a100x80.jpg".
            string rv = imgPath.Replace(".", iw + "x" + ih + ".");
            ViewData["rv"] = rv;
            // A previously generated file with that name is shown without resizing again.
            if (System.IO.File.Exists(Server.MapPath(rv))) return View();
            try
            {
                ImageHelper.MakeThumbnail(Server.MapPath(imgPath), Server.MapPath(rv), iw, ih,"Cut");
                ViewData["rv"] = rv;
            }
            catch (Exception e)
            {
                throw e;
            }
            return View();
        }

    }
}
