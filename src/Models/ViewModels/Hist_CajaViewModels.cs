/*
 * Holds a cash history filter: a date range and a transaction id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class Hist_CajaViewModels
    {
        /// <summary>
        /// Both dates use the yyyy-MM-dd edit format so that date inputs show and post them
        /// correctly. Nothing here checks that Desde is on or before Hasta.
        /// </summary>
        [DataType(DataType.Date, ErrorMessage = "Date only")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime Desde { get; set; }
        [DataType(DataType.Date, ErrorMessage = "Date only")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime Hasta { get; set; }
        public int Transaccion { get; set; }
    }
}
