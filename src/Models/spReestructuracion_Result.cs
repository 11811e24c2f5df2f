/*
 * Holds only an id and a member id.
 */
namespace QuadeVan.Models
{
    public class spReestructuracion_Result
    {
        public int ID { get; set; }
        public int SOCIO { get; set; }
    }
}
