using QuadeVan.Models;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    class getDetailsPeriodo
    {
        public string Value { get; set; }
        public string Text { get; set; }

    }
}
