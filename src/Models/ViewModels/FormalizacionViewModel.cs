/*
 * Holds a loan formalization screen: borrower data, the fiador's matching identity fields, and the
 * loan terms, state and audit values, plus PRESTAMO_DETALLE rows. There are no attributes or
 * logic, so every field binds as posted or keeps its default.
 */
using System;
using System.Collections.Generic;

namespace QuadeVan.Models.ViewModels
{
    public class FormalizacionViewModel
    {
        public int SOCIO_ID { get; set; }
        public string NO_EMPLEADO { get; set; }
        public string CEDULA { get; set; }
        public string NOMBRES { get; set; }
        public string AGENCIA { get; set; }
        public string TIPO_PAGO { get; set; }
        public decimal SALARIO { get; set; }
        public decimal CUOTA_AHORRO { get; set; }
        /// <summary>
        /// The fiador fields mirror the borrower's id, employee number, cédula and name. An unset
        /// SOCIO_ID_FIADOR reads as 0.
        /// </summary>
        public int SOCIO_ID_FIADOR { get; set; }
        public string NO_EMPLEADO_FIADOR { get; set; }
        public string CEDULA_FIADOR { get; set; }
        public string NOMBRES_FIADOR { get; set; }

        public int SOLICITUD { get; set; }
        public int TIPO_PRESTAMO { get; set; }
        public DateTime FECHA_INICIO { get; set; }
        public DateTime FECHA_FIN { get; set; }
        public int ESTADO { get; set; }
        public string RAZON { get; set; }
        public int REFERENCIA { get; set; }
        public int MONEDA { get; set; }
        public decimal MONTO { get; set; }
        /// <summary>
        /// PLAZO is a decimal here, unlike the int plazo fields in the other models, so a caller
        /// must convert it before using it as a cuota count.
        /// </summary>
        public decimal PLAZO { get; set; }
        public DateTime FECHA_CREACION { get; set; }
        public string USUARIO_CREACION { get; set; }

        public string PERIODO { get; set; }
        public int TIPO_DEDUCCION { get; set; }
        /// <summary>
        /// Detalle stays null until assigned.
        /// </summary>
        public List<PRESTAMO_DETALLE> Detalle { get; set; }
    }
}
