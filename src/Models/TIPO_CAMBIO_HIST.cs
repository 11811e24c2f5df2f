/*
 * Holds one history row of a string TIPO_CAMBIO value with its date, user and amount, plus
 * record-tracking fields.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class TIPO_CAMBIO_HIST
    {
        /// <summary>
        /// This TIPO_CAMBIO is a string, unlike the class of the same name, so it carries no typed
        /// link to that class.
        /// </summary>
        public string TIPO_CAMBIO { get; set; }
        public System.DateTime FECHA { get; set; }
        public string USUARIO { get; set; }
        public decimal MONTO { get; set; }
        public byte NoteExistsFlag { get; set; }
        public System.DateTime RecordDate { get; set; }
        public System.Guid RowPointer { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public System.DateTime CreateDate { get; set; }
    }
}
