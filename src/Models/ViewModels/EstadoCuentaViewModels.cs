
/*
 * Carries the period string, payment type and socio used to select an account statement, with no
 * validation.
 */
namespace QuadeVan.Models.ViewModels
{
    public class EstadoCuentaViewModels
    {
        public string PERIODO { get; set; }
        public int TIPOPAGO { get; set; }
        public int SOCIO { get; set; }

    }
}
