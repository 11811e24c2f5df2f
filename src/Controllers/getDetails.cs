using QuadeVan.Models;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;

namespace QuadeVan.Controllers
{
    class getDetails
    {
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }

    }
}
