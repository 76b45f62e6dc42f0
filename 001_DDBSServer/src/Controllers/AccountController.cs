// Sign-in stand-in: Forms authentication against the users in Web.config's credentials, in place
// of a real sign-in service.
using System.Web.Mvc;
using System.Web.Security;

namespace DDBS_Server.Controllers
{
    public class AccountController : Controller
    {
        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpPost]
        public ActionResult Login(string userName, string password, string returnUrl)
        {
#pragma warning disable 618
            if (!FormsAuthentication.Authenticate(userName, password))
#pragma warning restore 618
            {
                ViewBag.ReturnUrl = returnUrl;
                ViewBag.Error = "Wrong user name or password.";
                return View();
            }
            FormsAuthentication.SetAuthCookie(userName, false);
            return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "~/");
        }
    }
}
