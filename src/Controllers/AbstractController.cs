using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    /// <summary>
    /// Common base of the catalogue controllers.
    /// </summary>
    public abstract class AbstractController : Controller
    {
    }
}
