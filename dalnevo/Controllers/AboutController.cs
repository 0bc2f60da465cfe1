/*
 * Serves the site's fixed information pages: each action loads one infoPage record by a hard-coded
 * id from the injected IinfoPage service and renders it with the view named after the action, so
 * the page shown depends only on which action is called.
 */
using System.Web;
using System.Web.Mvc;
using TextHelper;
using Model;
using IService;
namespace dalnevo.Controllers
{
    public class AboutController : Controller
    {
        private readonly IinfoPage _infoPageDAL;
        /// <summary>
        /// The IinfoPage instance comes from the constructor, so it must be registered with
        /// whatever creates controllers.
        /// </summary>
        public AboutController(IinfoPage infoPageDAL)
        {
            _infoPageDAL = infoPageDAL;
        }
        public ActionResult tool()
        {
            // The ids differ per action (8, 4, 5, 6, 7); changing one changes which stored page
            // that route shows.
            infoPage model = _infoPageDAL.getById(8);
            return View(model);
        }

        public ActionResult about()
        {
            infoPage model = _infoPageDAL.getById(4);
            return View(model);
        }
        public ActionResult contact()
        {
            infoPage model = _infoPageDAL.getById(5);
            return View(model);
        }
        public ActionResult copyright()
        {
            infoPage model = _infoPageDAL.getById(6);
            return View(model);
        }
        public ActionResult pubpic()
        {
            infoPage model = _infoPageDAL.getById(7);
            return View(model);
        }
	}
}
