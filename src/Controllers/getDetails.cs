/*
 * A plain holder pairing an integer ID with a DESCRIPCION string.
 */
namespace QuadeVan.Controllers
{
    class getDetails
    {
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }

    }
}
