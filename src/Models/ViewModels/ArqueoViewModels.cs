/*
 * Holds one cash-count record: the opening and closing users and times, audit fields and a list of
 * ARQUEO_DETALLE rows. The date fields are non-nullable, so an unset one reads as
 * DateTime.MinValue, not null.
 */
using System;
using System.Collections.Generic;

namespace QuadeVan.Models.ViewModels
{
    public class ArqueoViewModels
    {
        public int caja { get; set; }
        public string usuario_apertura { get; set; }
        public DateTime fecha_apertura { get; set; }
        public string usuario_cierre { get; set; }
        public DateTime fecha_cierre { get; set; }
        public int transacc { get; set; }
        public string usuario_creacion { get; set; }
        public DateTime fecha_creacion { get; set; }
        public string usuario_modificacion { get; set; }
        public DateTime fecha_modificacion { get; set; }
        public List<ARQUEO_DETALLE> detalle { get; set; }
    }
}
