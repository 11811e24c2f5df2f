/*
 * Holds a SOCIO number, a required SALDO_ACTUAL and a PERSONA reference that is set separately.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class AHORRO
    {
        public int ID { get; set; }
        public int SOCIO { get; set; }
        public decimal SALDO_ACTUAL { get; set; }
    
        public virtual PERSONA PERSONA { get; set; }
    }
}
