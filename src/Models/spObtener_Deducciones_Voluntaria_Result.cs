/*
 * Holds one row of a period, a member id and an optional amount.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spObtener_Deducciones_Voluntaria_Result
    {
        public string PERIODO { get; set; }
        public int SOCIO { get; set; }
        public Nullable<decimal> MONTO { get; set; }
    }
}
