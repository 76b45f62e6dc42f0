/*
 * Serves the site's static pages by setting view bag text for each view to render; Index also
 * forwards a link left in TempData by an earlier request.
 */
using System.Web.Mvc;

namespace DDBS_Server.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            ViewBag.Message = "Distributed database system for biological samples";
            // TempData is removed once read, so the link appears only once; without a stored link
            // it is null.
            ViewBag.Link = TempData["ViewBagLink"];

            return View();
        }

        public ActionResult About()
        {
            ViewBag.Message = "Distributed database system for biological samples";

            return View();
        }

        public ActionResult Contact()
        {
            return View();
        }
    }
}
