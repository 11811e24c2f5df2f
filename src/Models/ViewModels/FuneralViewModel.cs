/*
 * Two models for funeral aid. The first holds one aid record: period, socio, deceased person,
 * exchange rate, amount, application status, agency and a PERSONA list. The second holds the
 * minimal inputs for an exchange-rate lookup on a transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace QuadeVan.Models.ViewModels
{
    public class FuneralViewModel
    {
        public string PERIODO { get; set; }
        public string PERIODO_REAL { get; set; }
        public int SOCIO { get; set; }
        public string NO_EMPLEADO { get; set; }
        public string NOMBRES { get; set; }
        public int PARENTESCO { get; set; }

        /// <summary>
        /// DataType.Date with the yyyy-MM-dd edit format makes the value render in the form that
        /// HTML date inputs read back.
        /// </summary>
        [DataType(DataType.Date, ErrorMessage = "Date only")]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime FECHA_OCURRENCIA { get; set; }
        public string NOMBRE_FALLECIDO { get; set; }
        public decimal TIPO_CAMBIO { get; set; }
        public DateTime FECHA_CREACION { get; set; }
        public string USUARIO_CREACION { get; set; }
        public string APLICADO { get; set; }
        public DateTime FECHA_APLICACION { get; set; }
        public string USUARIO_APLICO { get; set; }
        /// <summary>
        /// TIPO_PAGO and TIPO_PAGO_SOCIO are separate ints, and TIPO_PAGODESC is a third field.
        /// Nothing links them to each other.
        /// </summary>
        public int TIPO_PAGO { get; set; }
        public int TIPO_PAGO_SOCIO { get; set; }
        public string TIPO_PAGODESC { get; set; }
        public decimal MONTO { get; set; }
        public int ID_PERSONA { get; set; }
        public string AGENCIA { get; set; }
        public string NOMBRE_PERSONA { get; set; }

        /// <summary>
        /// The list stays null until assigned.
        /// </summary>
        public List<PERSONA> pERSONAs { get; set; }
    }
    /// <summary>
    /// Carries a transaction, amount, date, type string, period description and socio with no
    /// validation. An unposted int binds as 0.
    /// </summary>
    public class GetTcViewModel
    {
        public int transaccion { get; set; }
        public decimal monto { get; set; }
        public DateTime fecha { get; set; }
        public string type { get; set; }
        public string periododesc { get; set; }
        public int socio_ocurrencia { get; set; }
    }
}
