/*
 * Holds a payment period: string id, number and year, the from, to and payment dates, payment
 * type, state and description, and audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class PeriodoViewModels
    {
        /// <summary>
        /// The id, number and year are strings, so sorting them compares text. For example, 10
        /// sorts before 9.
        /// </summary>
        public string ID { get; set; }
        public string NUMERO { get; set; }
        public string YEAR { get; set; }
        /// <summary>
        /// Each date uses the yyyy-MM-dd edit format. Nothing here checks that FECHA_DESDE comes
        /// before FECHA_HASTA.
        /// </summary>
        [DataType(DataType.Date, ErrorMessage = "Date only")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime FECHA_DESDE { get; set; }
        [DataType(DataType.Date, ErrorMessage = "Date only")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime FECHA_HASTA { get; set; }
        [DataType(DataType.Date, ErrorMessage = "Date only")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime FECHA_PAGO { get; set; }
        public int TIPO_PAGO { get; set; }
        public string ESTADO { get; set; }
        public string DESCRIPCION { get; set; }
        public DateTime FECHA_CREACION { get; set; }
        public string USUARIO_CREACION { get; set; }
    }
}
