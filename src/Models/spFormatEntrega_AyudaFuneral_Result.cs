/*
 * Holds one flat row with a member's identity, the details of the occurrence, the relationship, an
 * optional amount and position fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spFormatEntrega_AyudaFuneral_Result
    {
        public string NOMBRES { get; set; }
        public int SOCIO { get; set; }
        public string NO_EMPLEADO { get; set; }
        public string CEDULA { get; set; }
        /// <summary>
        /// FECHA_OCURRENCIA is a string rather than a date, so it is displayed as given and needs
        /// parsing before any date arithmetic.
        /// </summary>
        public string FECHA_OCURRENCIA { get; set; }
        public string NOMBRE_FALLECIDO { get; set; }
        public string PARENTESCO { get; set; }
        public Nullable<decimal> MONTO { get; set; }
        public string CARGO { get; set; }
        public string CARGODESC { get; set; }
    }
}
