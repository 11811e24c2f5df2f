/*
 * Filter input for a cash report: a date range, a transaction, an option string and a currency.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class EfectivoViewModels
    {
        /// <summary>
        /// Required cannot fail for DateTime or int, because they always hold a value. Only the
        /// opcion string can fail it, when it is empty.
        /// </summary>
        [Required(ErrorMessage ="La fecha desde es requerida")]
        public DateTime desde { get; set; }
        [Required(ErrorMessage = "La fecha Hasta es requerida")]
        public DateTime hasta { get; set; }
        [Required(ErrorMessage = "La transacción es Requerida")]
        public int transaccion { get; set; }
        [Required(ErrorMessage ="La Opción es requerida")]
        public string opcion { get; set; }
        /// <summary>
        /// Moneda has no attributes, so it binds as 0 when it is not posted.
        /// </summary>
        public int Moneda { get; set; }
    }
}
