/*
 * Builds a restructuring request. The single-value fields act as an entry form for one loan, and
 * AgregarItemADetalle copies them into the ReestructuracionDetalle list. The remaining fields
 * describe the new loan being requested. Lines leave the list through their Retirar flag, and
 * Total adds up every line's principal and interest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuadeVan.Models.ViewModels
{
    public class ReestructuracionViewModel
    {
        public int prestamo { get; set; }        
        public decimal principal { get; set; }
        public decimal interes { get; set; }
        public int cuotas { get; set; }

        public string tipo_prestamoDesc { get; set; }
        public int SOCIO_ID_FIADOR { get; set; }
        public int TIPO_PRESTAMO { get; set; }
        public string RAZON { get; set; }
        public DateTime FECHA_SOLICITUD { get; set; }
        public int REFERENCIA { get; set; }
        public int MONEDA { get; set; }
        public decimal MONTO { get; set; }
        public decimal PLAZO { get; set; }
        public string PERIODO { get; set; }
        public int TIPO_DEDUCCION { get; set; }

        public List<ReestructuracionDetalleViewModel> ReestructuracionDetalle { get; set; }

        /// <summary>
        /// Adds up each line's Total, so an empty list gives 0 and lines of 100+10 and 200+20 give
        /// 330.
        /// </summary>
        public decimal Total()
        {
            return ReestructuracionDetalle.Sum(x => x.Total());
        }

        public ReestructuracionViewModel()
        {
            ReestructuracionDetalle = new List<ReestructuracionDetalleViewModel>();
        }

        /// <summary>
        /// All four entry fields must be nonzero, though negative values still pass.
        /// </summary>
        public bool SeAgregoUnProductoValido()
        {
            return this.prestamo != 0 && this.principal != 0 && this.interes != 0 && cuotas != 0;
        }

        public bool ExisteEnDetalle(int prestamoid)
        {
            return ReestructuracionDetalle.Any(x=> x.prestamo == prestamoid);
        }

        /// <summary>
        /// Removes the one line flagged Retirar. With no line flagged nothing is removed, and with
        /// more than one flagged SingleOrDefault throws.
        /// </summary>
        public void RetirarItemDeDetalle()
        {
            if (ReestructuracionDetalle.Count > 0)
            {
                var item = ReestructuracionDetalle.Where(x => x.Retirar).SingleOrDefault();
                ReestructuracionDetalle.Remove(item);
            }
        }

        /// <summary>
        /// Makes no duplicate check of its own; ExisteEnDetalle reports whether the loan is already
        /// listed.
        /// </summary>
        public void AgregarItemADetalle()
        {
            ReestructuracionDetalle.Add(new ReestructuracionDetalleViewModel { prestamo = this.prestamo, tipo_prestamo = this.tipo_prestamoDesc, principal = this.principal,interes = this.interes,cuotas = this.cuotas});
        }

    }
}
