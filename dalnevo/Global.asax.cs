/*
 * Configures the MVC application once at startup: Application_Start builds an Autofac container
 * that supplies controllers and the data-access and cache services, installs it as MVC's
 * dependency resolver, then registers areas, the global error filter and the URL routes.
 * RegisterRoutes maps friendly URLs such as hot/, new/, tag/{tag}, bizhi/{Id} and
 * {query}/page/{page} onto a small set of Home actions, passing the list variant through the route
 * value qType and paging through page. Routing tries routes in registration order and stops at the
 * first match, so the order of the MapRoute calls decides which action a URL reaches.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac.Integration.Mvc;
using Autofac;

namespace dalnevo
{
    // 注意: 有关启用 IIS6 或 IIS7 经典模式的说明，
    // 请访问 http://go.microsoft.com/?LinkId=9394801

    public class MvcApplication : System.Web.HttpApplication
    {
        /// <summary>
        /// Adds filters that wrap every controller action; Application_Start calls it with the
        /// global filter collection.
        /// </summary>
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            // HandleErrorAttribute catches unhandled action exceptions and, when custom errors are
            // enabled in configuration, renders the shared Error view instead of the raw exception
            // page.
            filters.Add(new HandleErrorAttribute());
        }

        /// <summary>
        /// Fills the route table, where the first matching route wins: fixed prefixes such as
        /// user/, hot/, new/, bizhi/, search/ and tag/ come before the {query} patterns that could
        /// otherwise read them as a category name, and Default comes last.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Keeps requests for .axd handler resources out of MVC routing so their own handlers
            // serve them.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // A request for Admin/ goes to the Home controller's 404 action rather than the Admin
            // controller; the Admin controller's Index is reached through evledor_manage/ instead.
            routes.MapRoute(
                "adminfalse",                                                // Route name
                "Admin/",                           // URL with parameters
                new { controller = "Home", action = "404" }  // Parameter defaults
            );
            routes.MapRoute(
                "admintrue",                                                // Route name
                "evledor_manage/",                           // URL with parameters
                new { controller = "Admin", action = "Index" }  // Parameter defaults
            );
            // Both user/ and user/{Id} reach Account.sUser; the bare form supplies no Id route
            // value, so the action must cope with its absence.
            routes.MapRoute(
                "userZone2",                                                // Route name
                "user/",                           // URL with parameters
                new { controller = "Account", action = "sUser" }  // Parameter defaults
            );
            routes.MapRoute(
                "userZone",                                                // Route name
                "user/{Id}",                           // URL with parameters
                new { controller = "Account", action = "sUser" }  // Parameter defaults
            );

            // hot/ and new/ reach Home.Index with qType 2 and 0 respectively; they sit ahead of
            // the {query} routes so the words hot and new are not taken as a category query.
            routes.MapRoute(
                "indexHot",                                                // Route name
                "hot/",                           // URL with parameters
                new { controller = "Home", action = "Index",qType = 2} // Parameter defaults
            );

            routes.MapRoute(
                "indexNew",                                                // Route name
                "new/",                           // URL with parameters
                new { controller = "Home", action = "Index", qType = 0 } // Parameter defaults
            );



            // Id is optional here, so bizhi with no further segment also reaches getArticleById,
            // just without an Id value.
            routes.MapRoute(
                "show",                                                // Route name
                "bizhi/{Id}",                           // URL with parameters
                new { controller = "Home", action = "getArticleById", Id = UrlParameter.Optional }  // Parameter defaults
            );
            routes.MapRoute(
                "search",                                                // Route name
                "search/{kw}",                           // URL with parameters
                new { controller = "Home", action = "search", kw = UrlParameter.Optional }  // Parameter defaults
            );

            // All six tag routes target getListBytag: the plain form leaves qType unset, /new adds
            // qType 0, /hot adds qType 2, and each has a /page/{page} twin; for example
            // tag/abc/hot/page/3 yields tag = abc, qType = 2, page = 3.
            routes.MapRoute(
                "tagList",                                                // Route name
                "tag/{tag}",                           // URL with parameters
                new { controller = "Home", action = "getListBytag", tag = UrlParameter.Optional }  // Parameter defaults
            );
            routes.MapRoute(
                "tagList/page",                                                // Route name
                "tag/{tag}/page/{page}",                           // URL with parameters
                new { controller = "Home", action = "getListBytag", tag = UrlParameter.Optional, page = UrlParameter.Optional } // Parameter defaults
            );
            routes.MapRoute(
                "tagList/new",                                                // Route name
                "tag/{tag}/new",                           // URL with parameters
                new { controller = "Home", action = "getListBytag", tag = UrlParameter.Optional, qType = 0 } // Parameter defaults
            );
            routes.MapRoute(
                "tagList/new/page",                                                // Route name
                "tag/{tag}/new/page/{page}",                           // URL with parameters
                new { controller = "Home", action = "getListBytag", tag = UrlParameter.Optional, qType = 0, page = UrlParameter.Optional } // Parameter defaults
            );

            routes.MapRoute(
                "tagList/hot",                                                // Route name
                "tag/{tag}/hot",                           // URL with parameters
                new { controller = "Home", action = "getListBytag", tag = UrlParameter.Optional, qType = 2 } // Parameter defaults
            );
            routes.MapRoute(
                "tagList/hot/page",                                                // Route name
                "tag/{tag}/hot/page/{page}",                           // URL with parameters
                new { controller = "Home", action = "getListBytag", tag = UrlParameter.Optional, qType = 2,page = UrlParameter.Optional } // Parameter defaults
            );

            // Matches two-segment URLs whose last segment ends in .html, e.g. news/15.html gives
            // query = news and Id = 15 and opens that article; it precedes Default, which would
            // otherwise treat news as a controller and 15.html as an action.
            routes.MapRoute(
                "showHtml",                                                // Route name
                "{query}/{Id}.html",                           // URL with parameters
                new { controller = "Home", action = "getArticleById" }  // Parameter defaults
            );
            // The category routes feed Home.Index with the first segment as query; as with tags,
            // /hot sets qType 2, /new sets qType 0 and /page/{page} adds paging, e.g.
            // photos/new/page/2 gives query = photos, qType = 0, page = 2.
            routes.MapRoute(
                "category",                                                // Route name
                "{query}/",                           // URL with parameters
                new { controller = "Home", action = "Index", query = UrlParameter.Optional}  // Parameter defaults
            );
            routes.MapRoute(
                "categoryHot",                                                // Route name
                "{query}/hot",                           // URL with parameters
                new { controller = "Home", action = "Index", query = UrlParameter.Optional,qType = 2} // Parameter defaults
            );
            routes.MapRoute(
                "categoryNew",                                                // Route name
                "{query}/new",                           // URL with parameters
                new { controller = "Home", action = "Index", query = UrlParameter.Optional, qType = 0 } // Parameter defaults
            );



            routes.MapRoute(
                "categoryPager",                                                // Route name
                "{query}/page/{page}",                           // URL with parameters
                new { controller = "Home", action = "Index", query = UrlParameter.Optional, page = UrlParameter.Optional } // Parameter defaults
            );

            routes.MapRoute(
                "categoryPagerHot",                                                // Route name
                "{query}/hot/page/{page}",                           // URL with parameters
                new { controller = "Home", action = "Index", query = UrlParameter.Optional, page = UrlParameter.Optional,qType = 2} // Parameter defaults
            );
            routes.MapRoute(
                "categoryPagerNew",                                                // Route name
                "{query}/new/page/{page}",                           // URL with parameters
                new { controller = "Home", action = "Index", query = UrlParameter.Optional, page = UrlParameter.Optional, qType = 0 } // Parameter defaults
            );

            // Registered last, so it only handles URLs that no earlier route matched, resolving
            // them as controller/action/id with Home.Index as the defaults.
            routes.MapRoute(
                "Default",                                              // Route name
                "{controller}/{action}/{id}",                           // URL with parameters
                new { controller = "Home", action = "Index", id = UrlParameter.Optional }  // Parameter defaults
            );

        }

        /// <summary>
        /// Runs once when the application starts; the container has to be built and installed as
        /// the resolver before requests arrive, because MVC then asks Autofac for each controller
        /// and its constructor dependencies.
        /// </summary>
        protected void Application_Start()
        {
            /*初始化mvc框架的依赖注入控制 开始
             * 
             * */
          var builder = new ContainerBuilder();
          // Registers every controller class in this assembly so MVC can create them through the
          // container.
          builder.RegisterControllers(typeof(MvcApplication).Assembly);
          // Also registers every type in the executing assembly under each interface it
          // implements; the explicit registrations below add the mappings for the listed service
          // interfaces.
          builder.RegisterAssemblyTypes(System.Reflection.Assembly.GetExecutingAssembly()).AsImplementedInterfaces();
          // Each data-access and cache implementation is registered as SingleInstance, so one
          // object is created on first use and shared by all requests and controllers for the
          // application's lifetime.
          builder.RegisterType<sqlService.articleCategoryDAL>().As<IService.IarticleCategory>().SingleInstance();
          builder.RegisterType<sqlService.articleDAL>().As<IService.Iarticle>().SingleInstance();
          builder.RegisterType<sqlService.commentsDAL>().As<IService.Icomments>().SingleInstance();
          builder.RegisterType<sqlService.userInfoDAL>().As<IService.IuserInfo>().SingleInstance();
          builder.RegisterType<sqlService.infoPageDAL>().As<IService.IinfoPage>().SingleInstance();
          builder.RegisterType<sqlService.flinkDAL>().As<IService.Iflink>().SingleInstance();
          builder.RegisterType<sqlService.siteNavDAL>().As<IService.IsiteNav>().SingleInstance();
          builder.RegisterType<sqlService.userTypeDAL>().As<IService.IuserType>().SingleInstance();
          builder.RegisterType<sqlService.siteInfoDAL>().As<IService.IsiteInfo>().SingleInstance();
          builder.RegisterType<CacheService.CacheHelper>().As<CacheService.ICache>().SingleInstance();
          builder.RegisterType<sqlService.followDAL>().As<IService.Ifollow>().SingleInstance();
          // Building fixes the set of registrations; anything added to the builder afterwards
          // would not reach this container.
          var container = builder.Build();
          // From here on MVC resolves controllers and other services through Autofac.
          DependencyResolver.SetResolver(new AutofacDependencyResolver(container));

            /*初始化mvc框架的依赖注入控制 结束
             * 
             * 
             * */
            AreaRegistration.RegisterAllAreas();

            // Areas were registered just above, so their routes already sit ahead of these in the
            // route table and are tried first; the global filters and the site routes are added
            // after them.
            RegisterGlobalFilters(GlobalFilters.Filters);
            RegisterRoutes(RouteTable.Routes);
        }
    }
}
