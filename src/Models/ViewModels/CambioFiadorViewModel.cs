/*
 * Carries three integer ids for a fiador change. With no attributes, any missing field binds as 0.
 */
namespace QuadeVan.Models.ViewModels
{
    public class CambioFiadorViewModel
    {
        public int PRESTAMO { get; set; }
        public int FIADOR_NEW { get; set; }
        public int SOCIO { get; set; }
    }
}
