/*
 * Pairs a FECHA with decimal COMPRA and VENTA values.
 */
using System;

namespace QuadeVan.Models.ViewModels
{
    public class TCViewModels
    {
        public DateTime FECHA { get; set; }

        public decimal COMPRA { get; set; }

        public decimal VENTA { get; set; }
    }
}
