
/*
 * Holds a contribution history query: the start and end periods as strings, socio, payment type
 * and an activity string.
 */
namespace QuadeVan.Models.ViewModels
{
    public class Hist_AportacionesViewModels
    {
        public string PpInicio { get; set; }
        public int socio { get; set; }
        public int pago { get; set; }
        public string PpFin { get; set; }
        public string Actividad { get; set; }
    }
}
