/*
 * Provides pages to list, create, rename, view and delete ASP.NET Identity roles through an
 * ApplicationRoleManager, restricted to administrators. The manager comes from the constructor
 * when one is passed in; otherwise it comes from the current request's OWIN context. Each view
 * receives roles wrapped in RoleViewModel. The POST actions call the manager asynchronously and
 * then redirect to Index.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity.Owin;
using QuadeVan.Models;

namespace QuadeVan.Controllers
{
    [AccessDeniedAuthorize(Roles = "Administrador")]
    public class RoleController : Controller
    {
        /// <summary>
        /// Stays null unless the constructor that takes a manager sets it.
        /// </summary>
        ApplicationRoleManager _roleManager;

        public RoleController() {}

        public RoleController(ApplicationRoleManager roleManager)
        {
            RoleManager = roleManager;
        }

        public ApplicationRoleManager RoleManager {
       
          // When no manager was passed in, the per-request manager registered in the OWIN context
          // is used.
          get { return _roleManager ?? HttpContext.GetOwinContext().Get<ApplicationRoleManager>(); }
            private set {_roleManager = value;}
        }

        // GET: Role
        public ActionResult Index()
        {
            var model = new List<RoleViewModel>();
            // Each role the manager exposes becomes one view model, in enumeration order.
            foreach (var role in RoleManager.Roles)
            {
                model.Add(new RoleViewModel(role));
            }
            return View(model);
        }

        // GET: Role/Create
        public ActionResult Create()
        {
            return View();
        }

        // POST: Role/Create
        [HttpPost]
        public async Task<ActionResult> Create(RoleViewModel model)
        {
            // The new role is built from the posted name only.
            var role = new ApplicationRole{Name = model.Name};
            await RoleManager.CreateAsync(role);
            return RedirectToAction("Index");
        }

        // GET: Role/Edit/5
        public async Task<ActionResult> Edit(string id)
        {
            var role = await RoleManager.FindByIdAsync(id);
            var model = new RoleViewModel(role);
            return View(model);
        }
        // POST: Role/Edit/5
        [HttpPost]
        public async Task<ActionResult> Edit(RoleViewModel model)
        {
            // UpdateAsync receives a new object holding only the posted Id and Name, not the
            // stored role.
            var role = new ApplicationRole{Id = model.Id,Name = model.Name};
            await RoleManager.UpdateAsync(role);
            return RedirectToAction("Index");
        }

        public async Task<ActionResult> Details(string id)
        {
            var role = await RoleManager.FindByIdAsync(id);
            var model = new RoleViewModel (role);
            return View(model);
        }

        public async Task<ActionResult> Delete(string id)
        {
            var role = await RoleManager.FindByIdAsync(id);
            var model = new RoleViewModel(role);
            return View(model);
        }

        /// <summary>
        /// This action has no ActionName attribute, so it is reached under the name
        /// DeleteConfirmed, and only with a valid antiforgery token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> DeleteConfirmed(string id)
        {
            var role = await RoleManager.FindByIdAsync(id);
            await RoleManager.DeleteAsync(role);
            return RedirectToAction("Index");
        }
    }
}
