/*
 * Has the same shape as spObtener_Deducciones_Voluntaria_Result but is a distinct type.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spObtener_Deducciones_Voluntaria_Result1
    {
        public string PERIODO { get; set; }
        public int SOCIO { get; set; }
        public Nullable<decimal> MONTO { get; set; }
    }
}
