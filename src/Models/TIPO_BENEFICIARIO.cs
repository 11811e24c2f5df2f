/*
 * Describes a lookup row with a description and creation and modification audit fields. The
 * constructor starts its BENEFICIARIOS collection as an empty set, so code can add related rows
 * straight away.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class TIPO_BENEFICIARIO
    {
        public TIPO_BENEFICIARIO()
        {
            this.BENEFICIARIOS = new HashSet<BENEFICIARIOS>();
        }
    
        public int ID { get; set; }
        public string DESCRIPCION { get; set; }
        /// <summary>
        /// All four audit fields may be left unset: the dates are nullable and the user names are
        /// strings with no default.
        /// </summary>
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual ICollection<BENEFICIARIOS> BENEFICIARIOS { get; set; }
    }
}
