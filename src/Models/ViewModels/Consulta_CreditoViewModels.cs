/*
 * A flat result row for a credit query. Most money and date values, such as salary, balances,
 * saldos and start and end dates, are typed as string, so no numeric arithmetic or culture
 * formatting happens in this class. The loan terms (plazo, amount, principal, interest and cuota
 * figures) and Capacidad_Pago are numeric, so callers can calculate with them. Agency and period
 * appear both as an int id and as a description string.
 */
namespace QuadeVan.Models.ViewModels
{
    public class Consulta_CreditoViewModels
    {
        public int Socio { get; set; }
        public string Nombre_Socio { get; set; }
        public string Empleado { get; set; }
        public int Agencia { get; set; }
        public string DescAgencia { get; set; }
        public string Derecho { get; set; }
        public string Salario { get; set; }
        public string Cuota_Ahorro { get; set; }
        public string Cuota_Aportacion { get; set; }
        public string Porcentaje_Endeudamiento { get; set; }
        public string Balance { get; set; }
        public string Derecho_Monto { get; set; }
        public string Derecho_Montoxcapacidad { get; set; }
        public string cuotasxCapacidad { get; set; }
        /// <summary>
        /// Among the capacity-related values, only Capacidad_Pago is a decimal.
        /// Derecho_Montoxcapacidad and cuotasxCapacidad are strings, so their values cannot be
        /// compared with it without first parsing them.
        /// </summary>
        public decimal Capacidad_Pago { get; set; }
        public string Antiguedad { get; set; }
        public string Periodo_Ingreso { get; set; }
        public string Fecha_Ingreso { get; set; }
        public string DescPeriodo { get; set; }
        /// <summary>
        /// The period appears three ways: this int, the Periodo_Ingreso string and the DescPeriodo
        /// text. Nothing here keeps them consistent.
        /// </summary>
        public int Periodo { get; set; }
        public string Saldo_Ahorro { get; set; }
        public string Saldo_Aportacion { get; set; }
        public string Saldo_Deuda { get; set; }
        public int Plazo { get; set; }
        public decimal Monto_Solicitado { get; set; }
        public decimal Principal { get; set; }
        public decimal Interes { get; set; }
        public decimal Cuota { get; set; }
        public decimal Principal_Cuota { get; set; }
        public decimal Interes_Cuota { get; set; }
        public string Fecha_Inicio { get; set; }
        public string Fecha_Fin { get; set; }
        public int TipoPrestamo { get; set; }
    }
}
