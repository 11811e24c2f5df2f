/*
 * Has the same properties as spObtener_Deducciones_Aportacion_Result but is a separate type. A row
 * of one cannot be used as the other without copying each field.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spObtener_Deducciones_Aportacion_Result1
    {
        public int APORTACION { get; set; }
        public int SOCIO { get; set; }
        public int LINEA { get; set; }
        public System.DateTime FECHA_TRANSACCION { get; set; }
        public int CUOTA { get; set; }
        public decimal MONTO { get; set; }
        public string PERIODO { get; set; }
        public int TIPO_DEDUCCION { get; set; }
        public int ANIO { get; set; }
        public string PAGADO { get; set; }
    }
}
