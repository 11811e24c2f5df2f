/*
 * Result shape holding a SOCIO and its DIAS_ACTIVO count, which may be null.
 */
namespace QuadeVan.Models
{
    using System;
    
    public partial class DIAS_ACTIVOS_Result
    {
        public Nullable<int> DIAS_ACTIVO { get; set; }
        public int SOCIO { get; set; }
    }
}
