
/*
 * Holds one loan line in a restructuring detail list, with a Retirar flag that marks the line for
 * removal by the parent model.
 */
namespace QuadeVan.Models.ViewModels
{
    public class ReestructuracionDetalleViewModel
    {
        public int prestamo { get; set; }
        public string tipo_prestamo { get; set; }
        public decimal principal { get; set; }
        public decimal interes { get; set; }
        public int cuotas { get; set; }

        public bool Retirar { get; set; }

        /// <summary>
        /// Principal plus interest, e.g. 100 + 15 gives 115.
        /// </summary>
        public decimal Total()
        {
            return this.principal + this.interes;
        }

    }
}
