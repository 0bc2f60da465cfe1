/*
 * Hosts the dalnevo site inside the test process so tests can call its controllers, handlers and
 * routes directly. The static constructor runs once: it builds a temp application root, points the
 * AppDomain's app paths and DataDirectory at it, adds the connection string and runs
 * Application_Start. Each Site instance recreates the SQLite database from schema.sql and carries
 * one browser's state (cookies, session, signed-in name, referrer) across its calls. Every request
 * starts in Begin, which sets HttpContext.Current, and Run, Handle and LogIn finish in End, which
 * copies the output and response cookies back. Because that state is process-wide, the assembly
 * turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using System.Web.SessionState;
using Mono.Data.Sqlite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace dalnevo.Tests
{
    /// <summary>
    /// The site in-process: Application_Start as the host runs it, a fresh database from the shipped
    /// schema, and requests (cookies, session, forms login) run through MVC's own action invoker.
    /// </summary>
    public class Site
    {
        /// <summary>
        /// Taken from this source file's build-time path, so the site's files are read from the
        /// source tree rather than the build output.
        /// </summary>
        public static readonly string WebRoot = FindWebRoot();
        /// <summary>
        /// One temp root per test process; the GUID in "N" form (32 hex digits) keeps separate runs
        /// apart.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "dalnevo-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Sent as the Cookie header on every request and refreshed by End from each response;
        /// entries are overwritten but never removed.
        /// </summary>
        public readonly Dictionary<string, string> cookies = new Dictionary<string, string>();
        /// <summary>
        /// One in-process session per Site, attached by Begin to every request, so a value an
        /// action stores (such as the captcha code) is there on the next request.
        /// </summary>
        private readonly HttpSessionStateContainer session = new HttpSessionStateContainer("s", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
        /// <summary>
        /// Name for each request's principal; null or empty gives an unauthenticated identity.
        /// LogIn sets it, and End sets it when a response sets or clears the forms cookie.
        /// </summary>
        public string User;
        public string Referrer;
        public string Output;

        /// <summary>
        /// Runs once, before any test can use a Site.
        /// </summary>
        static Site()
        {
            // CreateDirectory also creates Root itself.
            Directory.CreateDirectory(Root + "/App_Data");
            CopyDir(WebRoot + "/style", Root + "/style");
            // ASP.NET's runtime reads these slots as the physical and virtual application paths,
            // so mapped paths resolve under Root.
            AppDomain.CurrentDomain.SetData(".appPath", Root + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // |DataDirectory| in the connection string added below expands to this folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", Root + "/App_Data");
            // A request for "/" makes HttpContext.Current available to the configuration changes
            // and the Application_Start call that follow.
            Begin(new Site(), "GET", "/", "", null, null);
            // Resolves to Root/App_Data/dalnevo.db, the file each Site instance recreates; Setting
            // first clears the collection's read-only flag, without which Add throws.
            Setting(ConfigurationManager.ConnectionStrings, typeof(ConfigurationElement)).Add(new ConnectionStringSettings("dalnevo", "Data Source=|DataDirectory|dalnevo.db"));
            // Application_Start is a non-public instance method, so it is found and called by
            // reflection.
            MethodInfo start = typeof(MvcApplication).GetMethod("Application_Start", BindingFlags.NonPublic | BindingFlags.Instance);
            // An exception thrown inside the method arrives wrapped in TargetInvocationException.
            try { start.Invoke(new MvcApplication(), null); }
            catch (TargetInvocationException)
            {
                // AreaRegistration needs the ASP.NET host; the rest of Application_Start is what it does next.
                MvcApplication.RegisterGlobalFilters(GlobalFilters.Filters);
                MvcApplication.RegisterRoutes(RouteTable.Routes);
            }
        }

        /// <summary>
        /// Every instance starts from a fresh database: the file is deleted, which raises no error
        /// when it is absent, then rebuilt from the site's schema.sql.
        /// </summary>
        public Site()
        {
            File.Delete(Root + "/App_Data/dalnevo.db");
            // A direct path rather than |DataDirectory|, but the same file the connection string
            // names; opening the connection creates it.
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Root + "/App_Data/dalnevo.db"))
            {
                c.Open();
                SqliteCommand cmd = c.CreateCommand();
                cmd.CommandText = File.ReadAllText(WebRoot + "/App_Data/schema.sql");
                cmd.ExecuteNonQuery();
            }
            // Drops the cached "tags" entry so that a value cached from an earlier database is not
            // served against this one.
            new CacheService.CacheHelper().Delete("tags");
        }

        public static T Dal<T>()
        {
            return (T)DependencyResolver.Current.GetService(typeof(T));
        }

        /// <summary>Runs controller/action with a query string and, when form is given, a POST body; returns the action's result unexecuted.</summary>
        public ActionResult Run(string controller, string action, string query = "", string form = null, bool child = false)
        {
            // A null form means GET; otherwise the form text is UTF-8 encoded and sent as a
            // urlencoded POST body.
            return Run(controller, action, query, form == null ? null : Encoding.UTF8.GetBytes(form), "application/x-www-form-urlencoded", child);
        }

        public ActionResult Run(string controller, string action, string query, byte[] body, string contentType, bool child = false)
        {
            // The verb follows the body: no body gives GET, any body gives POST. The path is
            // /controller/action.
            HttpContext ctx = Begin(this, body == null ? "GET" : "POST", "/" + controller + "/" + action, query, body, contentType);
            // The route data is built by hand, so the route table is not consulted here; Route
            // covers it separately.
            RouteData rd = new RouteData();
            rd.Values["controller"] = controller;
            rd.Values["action"] = action;
            // MVC treats a request as a child action when this data token is present, and that is
            // what [ChildActionOnly] checks.
            if (child) rd.DataTokens["ParentActionViewContext"] = new ViewContext();
            // The controller type is matched by class name alone across the site assembly; Single
            // throws when no type matches or several do.
            Controller c = (Controller)DependencyResolver.Current.GetService(typeof(MvcApplication).Assembly.GetTypes().Single(t => t.Name == controller + "Controller"));
            c.ControllerContext = new ControllerContext(new RequestContext(new HttpContextWrapper(ctx), rd), c);
            Invoker inv = new Invoker();
            // Filters and model binding run as usual; the call returns false when no action method
            // has that name.
            bool found = inv.InvokeAction(c.ControllerContext, action);
            // End runs before the not-found check, so Output and cookies reflect the request
            // either way.
            End(ctx);
            if (!found) throw new InvalidOperationException("no action " + action);
            // No view is rendered, so Output holds only what the action wrote to the response
            // itself.
            return inv.Result;
        }

        /// <summary>Runs a handler on path?query as the host would; returns what it wrote.</summary>
        public string Handle(IHttpHandler handler, string path, string query)
        {
            HttpContext ctx = Begin(this, "GET", path, query, null, null);
            handler.ProcessRequest(ctx);
            // Flushing pushes the buffered response into the StringWriter; without it, Output
            // could miss what the handler wrote.
            ctx.Response.Flush();
            End(ctx);
            return Output;
        }

        /// <summary>The route values that the site's routes give a URL path.</summary>
        public RouteValueDictionary Route(string path)
        {
            HttpContext ctx = Begin(this, "GET", path, "", null, null);
            // Null when no route matches. End is not called, so cookies and Output keep their
            // earlier values.
            RouteData rd = RouteTable.Routes.GetRouteData(new HttpContextWrapper(ctx));
            return rd == null ? null : rd.Values;
        }

        public static string Content(ActionResult r)
        {
            // Throws InvalidCastException unless the action returned a ContentResult.
            return ((ContentResult)r).Content;
        }

        public static T Model<T>(ActionResult r)
        {
            // Works for ViewResult and PartialViewResult alike; the cast throws when the model is
            // of another type.
            return (T)((ViewResultBase)r).ViewData.Model;
        }

        public static object Data(ActionResult r, string key)
        {
            return ((ViewResultBase)r).ViewData[key];
        }

        /// <summary>Loads the captcha image as the login pages do; returns the code it shows.</summary>
        public string Captcha()
        {
            // The code is read from the session under the id passed to Vcode. The session belongs
            // to the Site, so it is still there after the request ends.
            Run("Account", "Vcode", "id=Logon");
            return (string)HttpContext.Current.Session["Logon"];
        }

        public int NewUser(string name, string pwd, int type = 0)
        {
            return Dal<IService.IuserInfo>().insert(new Model.userInfo { userName = name, userMail = name + "@mail.test", userPassword = TextHelper.Html.MD5(pwd), userType = type });
        }

        /// <summary>Signs in as a member the way the site's login does: the forms name and the userId cookie.</summary>
        public void LogIn(int userId, string name = "member")
        {
            // Set first, so this request and later ones carry the name; End changes it only if a
            // response touches the forms cookie.
            User = name;
            HttpContext ctx = Begin(this, "GET", "/", "", null, null);
            // setCookie reads HttpContext.Current, which Begin has just set; End then copies the
            // sealed cookie into cookies for later requests.
            TextHelper.Html.setCookie("userId", userId.ToString());
            End(ctx);
        }

        private static HttpContext Begin(Site site, string verb, string path, string query, byte[] body, string contentType)
        {
            StringWriter output = new StringWriter();
            // Each request writes its response into a new StringWriter, which is kept in Items so
            // that End can read it.
            HttpContext ctx = new HttpContext(new Worker(site, verb, path, query, body, contentType, output));
            SessionStateUtility.AddHttpSessionStateToContext(ctx, site.session);
            // An empty name gives a GenericIdentity that is not authenticated; no roles are
            // granted.
            ctx.User = new GenericPrincipal(new GenericIdentity(site.User ?? ""), new string[0]);
            ctx.Items["output"] = output;
            // Site code such as Html.setCookie and Log.Txt.add reads HttpContext.Current rather
            // than taking a context.
            HttpContext.Current = ctx;
            // Mono keeps appSettings per request path.
            Setting(ConfigurationManager.AppSettings, typeof(NameObjectCollectionBase))["qqServer"] = "http://127.0.0.1:8091/";
            return ctx;
        }

        private void End(HttpContext ctx)
        {
            Output = ctx.Items["output"].ToString();
            foreach (string key in ctx.Response.Cookies.AllKeys)
            {
                HttpCookie ck = ctx.Response.Cookies[key];
                // The forms cookie updates User instead of cookies: an empty value, as sign-out
                // writes, clears it, and otherwise the ticket's name is taken.
                if (key == FormsAuthentication.FormsCookieName)
                    User = string.IsNullOrEmpty(ck.Value) ? null : FormsAuthentication.Decrypt(ck.Value).Name;
                else
                    cookies[key] = ck.Value;
            }
        }

        /// <summary>
        /// [CallerFilePath] fills here at build time. For .../dalnevo.Tests/Site.cs the result is
        /// .../dalnevo.
        /// </summary>
        private static string FindWebRoot([CallerFilePath] string here = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "../dalnevo"));
        }

        /// <summary>The host reads these from the site's Web.config; the test host has no config of the site's, so they are set here.</summary>
        private static T Setting<T>(T collection, Type owner)
        {
            // Clears the first non-public bool field of owner whose name contains "readonly" in
            // any case, so the collection accepts changes; First throws if owner has no such
            // field.
            owner.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).First(f => f.FieldType == typeof(bool) && f.Name.ToLower().Contains("readonly")).SetValue(collection, false);
            return collection;
        }

        private static void CopyDir(string from, string to)
        {
            if (!Directory.Exists(from)) return;
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // Keeps the relative layout: from/css/a.css becomes to/css/a.css, and existing
                // files are overwritten.
                string t = to + f.Substring(from.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t, true);
            }
        }

        /// <summary>
        /// Stores the action's result instead of executing it, so tests can inspect it with
        /// Content, Model and Data.
        /// </summary>
        private class Invoker : ControllerActionInvoker
        {
            public ActionResult Result;

            protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
            {
                Result = actionResult;
            }
        }

        /// <summary>
        /// Feeds ASP.NET a request built from a Site's state. The verb, path, body and headers come
        /// from here, and the response goes to the given writer.
        /// </summary>
        private class Worker : SimpleWorkerRequest
        {
            private readonly Site site;
            private readonly string verb;
            private readonly string path;
            private readonly byte[] body;
            private readonly string contentType;

            public Worker(Site site, string verb, string path, string query, byte[] body, string contentType, TextWriter output)
                : base(path.TrimStart('/'), query, output)
            {
                this.site = site;
                this.verb = verb;
                this.path = path;
                this.body = body;
                this.contentType = contentType;
            }

            public override string GetHttpVerbName() { return verb; }
            public override string GetUriPath() { return path; }
            /// <summary>
            /// The file path equals the URI path and the path info is empty, so the whole path
            /// counts as one resource.
            /// </summary>
            public override string GetFilePath() { return path; }
            public override string GetPathInfo() { return ""; }
            /// <summary>
            /// Maps "~/App_Data/x" and "/App_Data/x" alike to Root + "/App_Data/x", so files the
            /// site writes land in the temp root.
            /// </summary>
            public override string MapPath(string virtualPath) { return Root + virtualPath.TrimStart('~'); }
            /// <summary>
            /// The whole body is handed over preloaded; a GET has none and reports length 0.
            /// </summary>
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override int GetTotalEntityBodyLength() { return body == null ? 0 : body.Length; }
            public override int GetPreloadedEntityBodyLength() { return GetTotalEntityBodyLength(); }

            public override string GetKnownRequestHeader(int index)
            {
                switch (index)
                {
                    case HeaderCookie:
                        // Joins the Site's cookies as "a=1; b=2", or gives an empty string when
                        // there are none.
                        return string.Join("; ", site.cookies.Select(c => c.Key + "=" + c.Value));
                    case HeaderContentType:
                        return contentType;
                    case HeaderContentLength:
                        return GetTotalEntityBodyLength().ToString();
                    case HeaderReferer:
                        return site.Referrer;
                }
                // Every other header comes from the base class.
                return base.GetKnownRequestHeader(index);
            }
        }
    }
}
