/*
 * Row with an ID, a string MUNICIPIO1, an int DEPARTAMENTO and audit fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class MUNICIPIO
    {
        public int ID { get; set; }
        public string MUNICIPIO1 { get; set; }
        public int DEPARTAMENTO { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        /// <summary>
        /// This reference is set apart from the int DEPARTAMENTO, and the class does not keep the
        /// two in step.
        /// </summary>
        public virtual DEPARTAMENTO DEPARTAMENTO1 { get; set; }
    }
}
