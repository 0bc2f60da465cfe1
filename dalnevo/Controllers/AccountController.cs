/*
 * Runs the site's account pages: profile viewing and editing, avatar and background upload,
 * password change, captcha images, member and administrator login, registration and QQ OAuth
 * login. Every user read and write goes through the injected IuserInfo, and IuserType is used only
 * to check an administrator's type name. Forms authentication sets a fixed name ("member" or
 * "siteadmin") rather than the user's own, so the account is identified by a separate "userId"
 * cookie, which actions read with int.Parse. The three login flows compare the form's captcha with
 * Session["Logon"] and then remove it. Login and Reg save the referring URL in a "from" cookie,
 * which the login handlers later use to choose where to redirect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.IO;
using System.Runtime.Serialization.Json;
using TextHelper;
using IService;
using MyVerifyCode;
using dalnevo.Models;
using System.Web.Security;
using CacheService;

namespace dalnevo.Controllers
{
    /// <summary>
    /// The forms identity tells only whether someone is logged in and in which role; the numeric
    /// user id always comes from the "userId" cookie that the login actions write just after
    /// SetAuthCookie, so any new login path must set both.
    /// </summary>
    public class AccountController : Controller
    {
        // GET: /Account/
        private readonly IuserInfo _userInfoDAL;

        private readonly IuserType _userTypeDAL;
        /// <summary>
        /// Both data-access dependencies are supplied by the dependency resolver and kept read-only
        /// for the controller's lifetime.
        /// </summary>
        public AccountController(IuserInfo userinfoDAL,IuserType userTypeDAL)
        {
            _userInfoDAL = userinfoDAL;
            _userTypeDAL = userTypeDAL;
        }
        


        public ActionResult Index()
        {
            // There is no account landing page, so the bare /Account/ route sends the visitor to
            // the site home.
            return RedirectToAction("Index", "Home");//重定向
        }

        //个人设置
        public ActionResult Set()
        {

            
            if (User.Identity.IsAuthenticated)
            {
                
                // int.Parse throws if the userId cookie is missing or not numeric; nothing here
                // catches it, so that case becomes an unhandled error rather than a redirect to
                // Login.
                int id = int.Parse(Html.readCookie("userId"));
                Model.userInfo userinfo = _userInfoDAL.getById(id);
                // The defaults are applied only to the object passed to the view and never saved,
                // so the stored record keeps its empty signature and avatar.
                if (string.IsNullOrWhiteSpace(userinfo.userQM)) userinfo.userQM = "这个家伙很懒，什么签名也没有......";
                if (string.IsNullOrWhiteSpace(userinfo.userTX)) userinfo.userTX = "/style/images/notx.gif";

                // userQQ holds the path of the user's uploaded background image, written by upBg,
                // and every profile view passes it to the layout through ViewData["bg"].
                ViewData["bg"] = userinfo.userQQ;
                return View(userinfo);

            }
            else
            {
                return RedirectToAction("Login");
            }

             
        }

        //更新头像
        public ActionResult setTx()
        {
            if (User.Identity.IsAuthenticated)
            {

                int id = int.Parse(Html.readCookie("userId"));
                Model.userInfo userinfo = _userInfoDAL.getById(id);

                ViewData["bg"] = userinfo.userQQ;
                return View(userinfo);
                

            }
            else
            {
                return RedirectToAction("Login");
            }
            
        }

        [HttpPost]
        public ActionResult upTx()
        {
            if (!User.Identity.IsAuthenticated) return RedirectToAction("Login");
            // The upload must come from a form field named FileUpload1; a zero-length file skips
            // to the error message at the end.
            var stream = Request.Files["FileUpload1"];
            if (stream.ContentLength > 0)
            {
                // The extension check is case-insensitive because of ToLower, so "A.JPG" passes,
                // but ".jpeg", ".png" and every other extension are rejected.
                if (Path.GetExtension(stream.FileName).ToLower() != ".jpg" && Path.GetExtension(stream.FileName).ToLower() != ".gif")
                {
                    return Content("<script>alert('只接受.jpg或.gif的头像图片！');window.location.href='/Account/setTx';</script>");
                }
                else
                {

                    // The folder is created before the save, because SaveAs fails if the target
                    // directory does not exist.
                    Html.checkOrCreateFloder("/upload/userHead/");

                    // Html.filename() supplies the base name and the original extension is kept,
                    // so "me.gif" becomes /upload/userHead/<generated>.gif; the virtual path, not
                    // the physical one, is what gets stored.
                    string path1 = "/upload/userHead/" + Html.filename() + Path.GetExtension(stream.FileName);
                    try
                    {
                        // The file is written to disk before the database update; if the update
                        // then throws, the catch reports an unknown error and the saved file stays
                        // on disk unreferenced.
                        stream.SaveAs(Server.MapPath(path1));

                        int id = int.Parse(Html.readCookie("userId"));
                        Model.userInfo userinfo = _userInfoDAL.getById(id);
                        userinfo.userTX = path1;
                        _userInfoDAL.update(userinfo);
                        Log.Txt.add(userinfo.userMail + "从IP" + Request.UserHostAddress + "上传了头像");
                        return Content("<script>alert('头像上传成功！');window.location.href='/Account/Set';</script>");
                    }
                    catch
                    {
                        // Every failure inside the try, including a bad userId cookie, ends in the
                        // same generic alert and a redirect to Set.
                        return Content("<script>alert('出现未知错误！');window.location.href='/Account/Set';</script>");
                    }
                }
               
            }
            else
            {
                return Content("<script>alert('提交的图片有错误！');window.location.href='/Account/Set';</script>");
            }
            
            
        }

        //更新背景
        public ActionResult setBg()
        {
            if (User.Identity.IsAuthenticated)
            {

                int id = int.Parse(Html.readCookie("userId"));
                Model.userInfo userinfo = _userInfoDAL.getById(id);

                ViewData["bg"] = userinfo.userQQ;
                return View(userinfo);
                

            }
            else
            {
                return RedirectToAction("Login");
            }
        }

        /// <summary>
        /// Works the same way as upTx and shares its folder and naming, but stores the path in
        /// userQQ, the field the profile views use as the background.
        /// </summary>
        public ActionResult upBg()
        {
            if (!User.Identity.IsAuthenticated) return RedirectToAction("Login");
            var stream = Request.Files["FileUpload1"];
            if (stream.ContentLength > 0)
            {
                if (Path.GetExtension(stream.FileName).ToLower() != ".jpg" && Path.GetExtension(stream.FileName).ToLower() != ".gif")
                {
                    return Content("<script>alert('只接受.jpg或.gif的图片！');window.location.href='/Account/setBg';</script>");
                }
                else
                {

                    Html.checkOrCreateFloder("/upload/userHead/");

                    string path1 = "/upload/userHead/" + Html.filename() + Path.GetExtension(stream.FileName);
                    try
                    {
                        stream.SaveAs(Server.MapPath(path1));

                        int id = int.Parse(Html.readCookie("userId")); 
                        Model.userInfo userinfo = _userInfoDAL.getById(id);
                        // Overwriting userQQ replaces only the reference; the earlier background
                        // file is not deleted.
                        userinfo.userQQ = path1;
                        _userInfoDAL.update(userinfo);
                        Log.Txt.add(userinfo.userMail + "从IP" + Request.UserHostAddress + "上传了背景");
                        return Content("<script>alert('背景上传成功！');window.location.href='/Account/Set';</script>");
                        
                    }
                    catch
                    {
                        return Content("<script>alert('出现未知错误！');window.location.href='/Account/Set';</script>");
                    }
                }

            }
            else
            {
                return Content("<script>alert('提交的图片有错误！');window.location.href='/Account/Set';</script>");
            }
        }

        //更改密码
        public ActionResult setPwd()
        {
            if (User.Identity.IsAuthenticated)
            {

                int id = int.Parse(Html.readCookie("userId"));
                Model.userInfo userinfo = _userInfoDAL.getById(id);
                ViewData["bg"] = userinfo.userQQ;
                return View(userinfo);

            }
            else
            {
                return RedirectToAction("Login");
            }
           

        }
        /// <summary>
        /// ChildActionOnly limits this to rendering inside another view, such as setPwd, so it
        /// cannot be requested directly by URL.
        /// </summary>
        [ChildActionOnly]
        public ActionResult setPwdForm()
        {
            if (!User.Identity.IsAuthenticated) return RedirectToAction("Login");
            return PartialView();
        }

        /// <summary>
        /// Request validation is turned off so that passwords containing characters such as "&lt;"
        /// are not rejected before they reach the MD5 comparison.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult upSetPwd(changePwd model)
        {
            if (!ModelState.IsValid)
            {
                return Content("<script>alert('数据填写不完整！');window.history.back();</script>");
            }
            else
            {
                // This action does no IsAuthenticated check of its own; the user is found only
                // through the userId cookie, and int.Parse throws if that cookie is absent.
                int id = int.Parse(Html.readCookie("userId"));
                Model.userInfo userinfo = _userInfoDAL.getById(id);
                // Stored passwords are MD5 strings from Html.MD5, so the typed old password is
                // hashed in the same way and compared as text.
                if (Html.MD5(model.oldpwd) != userinfo.userPassword)
                {
                    return Content("<script>alert('旧密码错误！');window.location.href='/Account/setPwd';</script>");
                }
                else
                {
                    // The confirmation is checked only after the old password matches, so a wrong
                    // old password is always the error reported first.
                    if (model.newpwd != model.newpwd2)
                    {
                        return Content("<script>alert('两次输入新密码不一致！');window.location.href='/Account/setPwd';</script>");
                    }
                    else
                    {
                        // The new password is saved with the same Html.MD5 hashing, which keeps
                        // checkUserLogin's comparison valid.
                        userinfo.userPassword = Html.MD5(model.newpwd);
                        _userInfoDAL.update(userinfo);
                        Log.Txt.add(userinfo.userMail + "从IP" + Request.UserHostAddress + "修改了密码");
                        return Content("<script>alert('密码修改成功！');window.location.href='/Account/Set';</script>");
                    }
                }
            }
        }

        //修改资料
        public ActionResult setInfo()
        {
            if (User.Identity.IsAuthenticated)
            {
                int id = int.Parse(Html.readCookie("userId"));
                Model.userInfo userinfo = _userInfoDAL.getById(id);

                ViewData["bg"] = userinfo.userQQ;
                return View(userinfo);  

            }
            else
            {
                return RedirectToAction("Login");
            }


            
        }
        [ChildActionOnly]
        public ActionResult setInfoForm()
        {
            if (!User.Identity.IsAuthenticated) return RedirectToAction("Login");
            int id = int.Parse(Html.readCookie("userId"));
            Model.userInfo userinfo = _userInfoDAL.getById(id);

            List<SelectListItem> sex = new List<SelectListItem>();

            // userSex is coded 0 for male and 1 for female; any value other than 0 preselects the
            // female option.
            if (userinfo.userSex == 0)
            {
                sex.Add(new SelectListItem{Value="0",Text="男",Selected=true});
                sex.Add(new SelectListItem { Value = "1", Text = "女" });
            }
            else
            {
                sex.Add(new SelectListItem { Value = "0", Text = "男" });
                sex.Add(new SelectListItem { Value = "1", Text = "女", Selected = true });
            }

            // Only the four editable fields are copied into the setInfo view model, so the form
            // never exposes the password or avatar fields.
            setInfo model = new setInfo();
            model.userSex = userinfo.userSex;
            model.userBrithday = userinfo.userBrithday;
            model.userMail = userinfo.userMail;
            model.userQM = userinfo.userQM;
            ViewData["sex"] = sex;
            return PartialView(model);
        }

        public ActionResult upSetInfo(setInfo info)
        {
            if (!User.Identity.IsAuthenticated) return RedirectToAction("Login");
            if (!ModelState.IsValid)
            {
                return Content("<script>alert('数据填写不完整！');window.history.back();</script>");
            }
            else
            {
                int id = int.Parse(Html.readCookie("userId"));
                Model.userInfo userinfo = _userInfoDAL.getById(id);
                // Each field passes through Html.InputText with its own size argument (100, 30,
                // 200) before being saved; userSex is copied unchanged.
                userinfo.userMail = Html.InputText(info.userMail,100);
                userinfo.userBrithday = Html.InputText(info.userBrithday,30);
                userinfo.userSex = info.userSex;
                userinfo.userQM = Html.InputText(info.userQM, 200);
                _userInfoDAL.update(userinfo);
                Log.Txt.add(userinfo.userMail + "从IP" + Request.UserHostAddress + "修改了资料头像");
                return Content("<script>alert('资料修改成功！');window.location.href='/Account/Set';</script>");
                
            }
        }

        //用户资料预览
        public ActionResult sUser(int Id)
        {

            // getById is expected to return an object rather than null for an unknown id, so an
            // empty userName is the only test for a missing user, and that case redirects home.
            Model.userInfo userinfo = _userInfoDAL.getById(Id);

            if (string.IsNullOrEmpty(userinfo.userName))
            {
                return RedirectToAction("Index","Home");
            }
            else
            {
                if (string.IsNullOrWhiteSpace(userinfo.userQM)) userinfo.userQM = "这个家伙很懒，什么签名也没有......";
                if (string.IsNullOrWhiteSpace(userinfo.userTX)) userinfo.userTX = "/style/images/notx.gif";
                ViewData["bg"] = userinfo.userQQ;
                 return View(userinfo);
                
            }

        }
        //顶部登陆
        public ActionResult sLogin()
        {
            if (User.Identity.IsAuthenticated)
            {
                // The header partial must always render, so any failure while reading the cookie
                // or loading the user falls back to an empty userInfo, the same model used for
                // anonymous visitors.
                try
                {
                    int id = int.Parse(Html.readCookie("userId"));
                    Model.userInfo userinfo = _userInfoDAL.getById(id);
                    if (string.IsNullOrWhiteSpace(userinfo.userTX)) userinfo.userTX = "/style/images/notx.gif";
                    return PartialView(userinfo);

                }
                catch
                {
                    return PartialView(new Model.userInfo());
                }
            }
            else
            {
                return PartialView(new Model.userInfo());
            }
        }
        //Admin面板获取登录用户名
        public ActionResult getLoginName()
        {
            // There is no IsAuthenticated check here; int.Parse throws if the userId cookie is
            // missing, and the "Error!" fallback only covers a user whose userName is null.
            ViewData["loginName"] = _userInfoDAL.getById(int.Parse(Html.readCookie("userId"))).userName;
            if (ViewData["loginName"] == null) ViewData["loginName"] = "Error!";
            return PartialView();
        }

        //登出
        public ActionResult logout()
        {
            // Only the forms authentication ticket is removed; the userId cookie is left in place,
            // and actions that check IsAuthenticated first will then send the visitor to Login.
            FormsAuthentication.SignOut();
            return RedirectToAction("Index", "Home");
        }
        
        //产生验证码
        public ActionResult Vcode(string id,string d)
        {
            // The generated text is stored in the session under the key given by id; the three
            // login handlers read Session["Logon"], so the captcha must be requested with id
            // "Logon" for their comparison to succeed.
            VerifyCode vCode = new VerifyCode();
            string code = vCode.CreateVerifyCode();
            Session[id] = code;
            // Padding is set before CreateImage and after the code text is created, so it only
            // changes how the image is drawn.
            vCode.Padding = 10;
            byte[] vByte = vCode.CreateImage(code);
            return File(vByte, "image/jpeg");
        }


        //超级管理员登录
        public ActionResult superLogin()
        {
            return View();
        }
        [HttpPost]
        public ActionResult checkAdminLogin(adminLogin model)
        {
            if (ModelState.IsValid)
            {
                // A plain string comparison with the session value, which is case-sensitive; an
                // expired session gives null and fails unless the submitted value is also null.
                if ((string)Session["Logon"] == model.userYZM)
                {
                    // Removing the code after one match means every attempt, successful or not,
                    // needs a fresh captcha image.
                    Session.Remove("Logon");
                    // The account goes through Html.InputText and the password through Html.MD5,
                    // in the same form used by checkUserLogin and RegSubmit.
                    Model.userInfo LoginUser = _userInfoDAL.getLoginUser(Html.InputText(model.userAc,100), Html.MD5(model.userPwd));

                    // getLoginUser returns an object even when nothing matches; here a blank
                    // userMail counts as no match, while checkUserLogin tests Id == 0 instead.
                    if (string.IsNullOrWhiteSpace(LoginUser.userMail))
                    {
                        return Content("<script>alert('用户名或密码错误！');window.location.href='/Account/superLogin/';</script>");
                    }
                    else
                    {

                        // Access depends on the type record's name being exactly the administrator
                        // type name, not on a numeric type id; the rejection message then shows
                        // that type's name.
                        if (_userTypeDAL.getById(LoginUser.userType).TypeName != "管理员")
                        {
                            return Content("<script>alert('" + _userTypeDAL.getById(LoginUser.userType).TypeName+ "不允许登录！');window.location.href='/Account/superLogin/';</script>");
                           
                        }
                        else
                        {
                            // The forms name "siteadmin" is what getUserSate returns for
                            // administrators, and the userId cookie written next ties the session
                            // to the real account.
                            FormsAuthentication.SetAuthCookie("siteadmin", false);
                            Log.Txt.add(model.userAc + "从IP" + Request.UserHostAddress + "登录了后台");
                            Html.setCookie("userId", LoginUser.Id.ToString());
                            return RedirectToAction("ilynn", "Admin");
                        }
                    }
                }
                else
                {
                    return Content("<script>alert('验证码错误！');window.location.href='/Account/superLogin/';</script>");
                }
            }
            else
            {
                return Content("<script>alert('输入数据不完整！');window.location.href='/Account/superLogin/';</script>");
            }
        }

        //获取登录状态
        public ActionResult getUserSate()
        {
            if (User.Identity.IsAuthenticated)
            {
                // The identity name is the role label set at login ("member" or "siteadmin"), not
                // a user name; "0" means not logged in.
                return Content(User.Identity.Name);
            }
            else
            {
                return Content("0");
            }
        }
        //登陆
        public ActionResult Login()
        {
            if (User.Identity.IsAuthenticated) return RedirectToAction("Index", "Home");
            try
            {
                // When there is no referrer, UrlReferrer is null, ToString throws, and the empty
                // catch leaves any earlier "from" cookie unchanged.
                Html.setCookie("from", Request.UrlReferrer.ToString());
            }
            catch { }

            return View();
        }
        
        [HttpPost]
        public ActionResult checkUserLogin(Logon model)
        {
            if (ModelState.IsValid)
            {
                // Session["Logon"] is the value stored by Vcode; it is removed once matched so the
                // same code cannot be used twice.
                if ((string)Session["Logon"] == model.yzm)
                {
                    Session.Remove("Logon");
                    // Account text and hashed password must match a stored user; Id == 0 on the
                    // returned object means no match.
                    Model.userInfo LoginUser = _userInfoDAL.getLoginUser(Html.InputText(model.UserAc,100), Html.MD5(model.userPassword));

                    if (LoginUser.Id == 0)
                    {

                        return Content("<script>alert('用户名或密码错误！');window.location.href='/Account/Login';</script>");
                    }
                    else
                    {
                        // Every member gets the same forms name, so the following userId cookie is
                        // the only record of which account logged in.
                        FormsAuthentication.SetAuthCookie("member", false);
                        Log.Txt.add(model.UserAc + "从IP" + Request.UserHostAddress + "登录了网站");
                        Html.setCookie("userId", LoginUser.Id.ToString());
                        try
                        {
                            if (string.IsNullOrWhiteSpace(Html.readCookie("from"))) return RedirectToAction("Set", "Account");//重定向


                            string from = Html.readCookie("from");
                            // Only a referrer containing ".html" is followed; any other referrer,
                            // or a missing one, goes to the Set page, and an exception while
                            // reading the cookie is treated the same way.
                            if (from.IndexOf(".html") > -1)
                            {
                                return Redirect(from);
                            }
                            else
                            {
                                return RedirectToAction("Set", "Account");
                            }
                        }
                        catch
                        {
                            return RedirectToAction("Set", "Account");
                        }
                    }
                }
                else
                {
                    return Content("<script>alert('验证码输入错误！');window.location.href='/Account/Login';</script>");
                }
            }
            else
            {
                return Content("<script>alert('登录信息输入错误！');window.location.href='/Account/Login';</script>");
            }
        }

        //注册
        public ActionResult Reg()
        {
            if (User.Identity.IsAuthenticated) return RedirectToAction("Index", "Home");
            try
            {
                Html.setCookie("from", Request.UrlReferrer.ToString());
            }
            catch { }
            return View();
        }

        public ActionResult RegSubmit(reg model)
        {
            if (ModelState.IsValid)
            {
                if ((string)Session["Logon"] == model.yzm)
                {
                    // checkFit with mode 1 checks the account (mail) and mode 0 the nickname; a
                    // nonzero result in either case counts as a duplicate and stops registration.
                    if (_userInfoDAL.checkFit(Html.InputText(model.userAc,100), 1) != 0 || _userInfoDAL.checkFit(Html.InputText(model.userNetName,100), 0) != 0)
                    {
                        return Content("<script>alert('重复注册的帐号或昵称！');window.history.back();</script>");
                    }
                    else
                    {
                        // Every optional text field is set to an empty string instead of null,
                        // because other actions test these fields with IsNullOrWhiteSpace and
                        // substitute defaults.
                        Model.userInfo userInfo = new Model.userInfo();
                        userInfo.userBrithday = "";
                        userInfo.userMail = Html.InputText(model.userAc, 100);
                        userInfo.userName = Html.InputText(model.userNetName, 100);
                        userInfo.userOpenId = "";
                        userInfo.userPassword = Html.MD5(model.userpwd);
                        userInfo.userQM = "";
                        userInfo.userQQ = "";
                        userInfo.userSex = 0;
                        userInfo.userTX = "";
                        // userType 0 is the ordinary member type; checkAdminLogin admits only
                        // accounts whose type name is the administrator name.
                        userInfo.userType = 0;

                        // The insert does not return an id, so the new row is read back with
                        // getLoginUser using the same mail and hash.
                        _userInfoDAL.insert(userInfo);



                        //执行登录
                        Model.userInfo LoginUser = _userInfoDAL.getLoginUser(userInfo.userMail, userInfo.userPassword);

                        // If the read-back fails (Id == 0), the user is simply not logged in, but
                        // the redirect below still runs.
                        if (LoginUser.Id != 0)
                        {
                            FormsAuthentication.SetAuthCookie("member", false);
                            Html.setCookie("userId", LoginUser.Id.ToString());
                            Log.Txt.add(userInfo.userMail + "从IP" + Request.UserHostAddress + "登录了网站");
                        }


                        try
                        {
                            // Unlike checkUserLogin, a missing "from" cookie sends a new member to
                            // the home page, while a referrer without ".html" still goes to Set.
                            if (string.IsNullOrWhiteSpace(Html.readCookie("from"))) return RedirectToAction("Index", "Home");//重定向


                            string from = Html.readCookie("from");
                            if (from.IndexOf(".html") > -1)
                            {
                                return Redirect(from);
                            }
                            else
                            {
                                return RedirectToAction("Set", "Account");
                            }
                        }
                        catch
                        {
                            return RedirectToAction("Set", "Account");
                        }

                       



                    }
                }
                else
                {
                    
                    return Content("<script>alert('验证码输入错误，返回后请点击刷新验证码！');window.history.back();</script>");
                }
            }
            else
            {
                return Content("<script>alert('注册信息输入错误，返回后请点击刷新验证码！');window.history.back();</script>");
            }

        }
        //检验邮箱
        public ActionResult checkUserMail(string userMail)
        {
            // "3" marks an empty input, separate from the checkFit result, where 0 means the mail
            // is free and any other value means it is already taken.
            if (string.IsNullOrWhiteSpace(userMail)) return Content("3");
            string reg = _userInfoDAL.checkFit(Html.InputText(userMail,100), 1).ToString();

          

            return Content(reg);
        }

        /// <summary>
        /// 检验昵称，0为未重复，其他为重复
        /// </summary>
        public ActionResult checkUserNetName(string userNetName)
        {
            // IsNullOrEmpty is used here, not IsNullOrWhiteSpace as in checkUserMail, so a name
            // made only of spaces is passed on to checkFit.
            if (string.IsNullOrEmpty(userNetName)) return Content("3");
            string reg = _userInfoDAL.checkFit(Html.InputText(userNetName, 100), 0).ToString();

            

            return Content(reg);
        }

        /// <summary>
        /// 第三方QQ登陆
        /// </summary>
        public ActionResult qqLogin(string code)
        {
            // code is the authorization code sent back by the QQ OAuth redirect; without it there
            // is nothing to exchange, so the visitor is sent home.
            if (string.IsNullOrEmpty(code)) return RedirectToAction("Index", "Home");
            string qqServer = System.Configuration.ConfigurationManager.AppSettings["qqServer"];

            // The redirect_uri must match the one registered for the app, and the code is appended
            // last without URL encoding.
            string httpUrl = qqServer + "oauth2.0/token?grant_type=authorization_code&client_id=YOUR_QQ_APP_ID&redirect_uri=" + Server.UrlEncode("http://www.picture-site.example/Account/qqLogin/") + "&client_secret=YOUR_QQ_APP_SECRET&code=" + code;

            // The token response is kept as a raw query string and later appended to the "me" and
            // get_user_info requests, so its parameters, such as the access token, are sent along
            // unchanged.
            string getUrl = Html.getUrlResponseStr(httpUrl);

            // The "me" endpoint answers with JSONP text in the form callback( {...} ); the wrapper
            // is stripped below so that the JSON serializer can read the body.
            string oauthRes = Html.getUrlResponseStr(qqServer + "oauth2.0/me?" + getUrl);

           

            string openid = "";

           

            #region 获取openid
            DataContractJsonSerializer ser1 = new DataContractJsonSerializer(typeof(qqOpenID));
            byte[] bytes1;

            // Removing "callback(" and ");" and trimming leaves only the JSON object, which is
            // mapped onto qqOpenID.
            bytes1 = System.Text.Encoding.UTF8.GetBytes(oauthRes
                    .Replace("callback(", "")
                    .Replace(");", "").Trim());
            

            using (MemoryStream ms = new MemoryStream(bytes1))
            {
                try
                {
                    // If the payload is an error object with no openid field, the cast still
                    // succeeds but openid stays null; a read failure is shown as an alert.
                    qqOpenID openidObj = ser1.ReadObject(ms) as qqOpenID;
                    openid = openidObj.openid;
                }
                catch (Exception ex)
                {
                    // JavaScriptStringEncode escapes the exception message so that quotes or line
                    // breaks in it cannot break the inline script string.
                    return Content("<script>alert('QQ登陆失败,信息为" + HttpUtility.JavaScriptStringEncode(ex.Message) + "！');window.location.href='/Account/Login';</script>");
                }
            }
            #endregion

            //获取用户信息
            string userInfo = Html.getUrlResponseStr(qqServer + "user/get_user_info?"+ getUrl + "&oauth_consumer_key=YOUR_QQ_APP_ID&openid=" + openid);
            

            #region 设置OpenId并获取用户信息
            //获取用户信息
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(qqLoginInfo));
            byte[] bytes;
            // The user-info JSON is read as UTF-8 and mapped onto qqLoginInfo, from which
            // nickname, figureurl_2 and gender are used.
            bytes = System.Text.Encoding.UTF8.GetBytes(userInfo);
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                try
                {
                    qqLoginInfo info = ser.ReadObject(ms) as qqLoginInfo;

                    //查询并插入数据
                    Model.userInfo oLoginInfo = _userInfoDAL.getByOpenId(Html.InputText(openid,2000));

                    // getByOpenId returns an object even when no account is linked to this openid;
                    // an empty userName marks a first-time QQ login, and a new account is created.
                    if (string.IsNullOrEmpty(oLoginInfo.userName))
                    {
                        // If the nickname is already taken, a 14-digit yyyyMMddHHmmss timestamp is
                        // appended in parentheses, so "nick" becomes "nick(" plus those digits
                        // plus ")".
                        string name = _userInfoDAL.getByName(info.nickname).userName;
                        if (string.IsNullOrEmpty(name))
                        {
                            oLoginInfo.userName = info.nickname;
                        }
                        else
                        {
                            oLoginInfo.userName = info.nickname + "(" + DateTime.Now.ToString("yyyyMMddHHmmss") + ")";
                        }

                        //头像图片地址

                        string headUrl = "/upload/userHead/"+Html.filename()+".jpg";
                        // The whole file path is passed here, while upTx passes only the folder;
                        // saveImgByUrl then downloads the figureurl_2 image to that path.
                        Html.checkOrCreateFloder(headUrl);
                        try
                        {
                            // A failed avatar download stops the whole login with an alert, before
                            // any account row is inserted.
                            Html.saveImgByUrl(info.figureurl_2, headUrl);
                            oLoginInfo.userTX = headUrl;
                        }
                        catch (Exception ex1)
                        {
                            return Content("<script>alert('QQ登陆失败,信息为" + HttpUtility.JavaScriptStringEncode(ex1.Message) + "！');window.location.href='/Account/Login';</script>");
                        }

                        //其他属性
                        oLoginInfo.userBrithday = "";
                        oLoginInfo.userMail = "";
                        oLoginInfo.userPassword = "";
                        oLoginInfo.userQM = "";
                        oLoginInfo.userQQ = "";
                        oLoginInfo.userType = 0;
                        // The gender text is compared with the male label; anything else,
                        // including an empty value, is saved as 1, the female code used by
                        // setInfoForm.
                        oLoginInfo.userSex = info.gender == "男" ? 0 : 1;
                        oLoginInfo.userOpenId = openid;
                        // The account is created with an empty password and mail, so it can only
                        // be used through QQ login; it is then read back by openid to get its new
                        // Id.
                        _userInfoDAL.insert(oLoginInfo);

                        Model.userInfo newUserInfo = _userInfoDAL.getByOpenId(openid);

                        ViewData["form"] = "http://www.picture-site.example/";
                        ViewData["userId"] = newUserInfo.Id.ToString();

                        string from = "";
                        // Sets the same member identity and userId cookie as a normal login, but
                        // unlike the returning-user branch, no log entry is written here.
                        FormsAuthentication.SetAuthCookie("member", false);
                        Html.setCookie("userId", newUserInfo.Id.ToString());
                        try
                        {
                            ViewData["form"] = Html.readCookie("from");
                            from = Html.readCookie("from").ToLower();
                        }
                        catch
                        {
                        }

                        // from is empty when the cookie read fails, and then every IndexOf returns
                        // -1, so a new user goes to Set; a referrer naming an image goes to
                        // Home/collect with that image as the img value.
                        if (from.IndexOf(".jpg") < 0 && from.IndexOf(".gif") < 0 && from.IndexOf(".jpeg") < 0 && from.IndexOf(".png") < 0)
                        {
                            return RedirectToAction("Set", "Account");
                        }
                        else
                        {
                            return RedirectToAction("collect", "Home", new { img = from });
                        }
                        
                    }
                    else
                    {
                        //执行登录
                        FormsAuthentication.SetAuthCookie("member", false);
                        // A returning QQ user is logged in by the stored Id without any password
                        // check, because the openid match is the proof of identity.
                        Html.setCookie("userId", oLoginInfo.Id.ToString());
                        Log.Txt.add(oLoginInfo.userName + "从IP" + Request.UserHostAddress + "登录了网站");


                        //重定向
                        string from = "";

                        try
                        {
                            // ToLower throws if the "from" cookie is missing, and the catch sends
                            // the user to Set; otherwise image referrers go to collect, .html
                            // referrers are followed, and anything else goes to Set.
                            from = Html.readCookie("from").ToLower();
                            if (from.IndexOf(".jpg") < 0 && from.IndexOf(".gif") < 0 && from.IndexOf(".jpeg") < 0 && from.IndexOf(".png") < 0)
                            {
                                if (from.IndexOf(".html") > -1)
                                {
                                    return Redirect(from);
                                }
                                else
                                {
                                    return RedirectToAction("Set", "Account");
                                }
                            }
                            else
                            {
                                return RedirectToAction("collect", "Home", new { img = from });
                            }
                        }
                        catch
                        {
                            return RedirectToAction("Set", "Account");
                        }
                        
                    }


                }
                catch (Exception e1)
                {
                    // Any failure after the openid step, such as bad user-info JSON or a
                    // data-access error, ends the QQ login with an escaped alert and a return to
                    // the Login page.
                    return Content("<script>alert('QQ登陆失败,信息为" + HttpUtility.JavaScriptStringEncode(e1.Message) + "！');window.location.href='/Account/Login';</script>");
                }
            }
            #endregion
        }
    }
}
