using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DevExpress.XtraReports.UI;
using QuadeVan.Models;

namespace QuadeVan.Reports
{
    /// <summary>
    /// A report of the project: when it is shown or exported it opens a QuadeVanEntities and takes its rows from
    /// Filas, which reads its parameters in the order the controllers set them. A parameter that names nothing
    /// gives no rows. A visible parameter is one the controller leaves unset and the report's page asks for; each
    /// report says what it shows while it is unset.
    /// </summary>
    public abstract class Reporte : XtraReport
    {
        protected abstract IEnumerable Filas(QuadeVanEntities db);

        protected override void OnDataSourceDemanded(EventArgs e)
        {
            using (var db = new QuadeVanEntities())
            {
                DataSource = Filas(db).Cast<object>().ToList();
            }
        }

        protected string Texto(int i)
        {
            return Parameters[i].Value == null ? null : Convert.ToString(Parameters[i].Value, CultureInfo.InvariantCulture);
        }

        protected int? Numero(int i)
        {
            int n;
            return int.TryParse(Texto(i), out n) ? n : (int?)null;
        }

        protected DateTime? Fecha(int i)
        {
            return Parameters[i].Value as DateTime?;
        }

        /// <summary>The IDs of the periods of pay type tipoPago (any when null) from period ID inicio to period ID fin,
        /// by their dates; none when either is not a period.</summary>
        protected static List<string> Periodos(QuadeVanEntities db, string inicio, string fin, int? tipoPago)
        {
            var periodos = db.PERIODO.ToList().Where(p => tipoPago == null || p.TIPO_PAGO == tipoPago).ToList();
            var desde = periodos.FirstOrDefault(p => p.ID == inicio);
            var hasta = periodos.FirstOrDefault(p => p.ID == fin);
            if (desde == null || hasta == null) return new List<string>();
            return periodos.Where(p => p.FECHA_DESDE >= desde.FECHA_DESDE && p.FECHA_HASTA <= hasta.FECHA_HASTA).Select(p => p.ID).Distinct().ToList();
        }

        /// <summary>The first day of the periods written "NN/YYYY" (any pay type); null when there is none.</summary>
        protected static DateTime? Desde(QuadeVanEntities db, string texto)
        {
            return db.PERIODO.ToList().Where(p => p.NUMERO + "/" + p.YEAR == texto).Select(p => (DateTime?)p.FECHA_DESDE).Min();
        }

        /// <summary>The last day (to its end) of the periods written "NN/YYYY"; null when there is none.</summary>
        protected static DateTime? Hasta(QuadeVanEntities db, string texto)
        {
            return db.PERIODO.ToList().Where(p => p.NUMERO + "/" + p.YEAR == texto).Select(p => (DateTime?)p.FECHA_HASTA.Date.AddDays(1).AddTicks(-1)).Max();
        }

        protected static Dictionary<int, PERSONA> Socios(QuadeVanEntities db)
        {
            return db.PERSONA.ToDictionary(s => s.ID);
        }

        protected static string Nombre(Dictionary<int, PERSONA> socios, int? socio)
        {
            PERSONA persona;
            return socio != null && socios.TryGetValue(socio.Value, out persona) ? persona.NOMBRES : null;
        }

        /// <summary>The payroll lines of the periods and pay type, in order.</summary>
        protected static List<PLANILLA_DETALLE> LineasPlanilla(QuadeVanEntities db, List<string> periodos, int? tipoPago)
        {
            return db.PLANILLA_DETALLE.Where(d => periodos.Contains(d.PERIODO) && d.TIPO_PAGO == tipoPago).ToList()
                .OrderBy(d => d.PERIODO).ThenBy(d => d.LINEA).ToList();
        }

        /// <summary>A payroll line's deductions, in dollars as it is stored (factor 1) or in córdobas (factor = its TIPO_CAMBIO).</summary>
        protected static object Deducciones(PLANILLA_DETALLE d, string nombre, decimal factor)
        {
            return new
            {
                d.PERIODO, d.SOCIO, NOMBRES = nombre,
                CUOTA_AHORRO = Math.Round(d.CUOTA_AHORRO * factor, 2), APORTACION = Math.Round(d.APORTACION * factor, 2),
                TOTAL_REGULAR = Math.Round(d.TOTAL_REGULAR * factor, 2), TOTAL_ESCOLAR = Math.Round(d.TOTAL_ESCOLAR * factor, 2),
                TOTAL_CAJA = Math.Round(d.TOTAL_CAJA * factor, 2), AYUDA_FUNERAL = Math.Round(d.AYUDA_FUNERAL * factor, 2),
                AYUDA_VOLUNTARIA = Math.Round(d.AYUDA_VOLUNTARIA * factor, 2),
                TOTAL = Math.Round((d.CUOTA_AHORRO + d.APORTACION + d.TOTAL_REGULAR + d.TOTAL_ESCOLAR + d.TOTAL_CAJA + d.AYUDA_FUNERAL + d.AYUDA_VOLUNTARIA) * factor, 2)
            };
        }

        /// <summary>The payroll deductions of period ID parameter 0 and pay type parameter 1 totalled per agency of the
        /// members, in dollars as they are stored or in córdobas (each line at its TIPO_CAMBIO).</summary>
        protected IEnumerable DeduccionesPorAgencia(QuadeVanEntities db, bool cordobas)
        {
            var socios = Socios(db);
            var agencias = db.AGENCIA.ToDictionary(a => a.ID, a => a.NOMBRE);
            Func<PLANILLA_DETALLE, decimal> factor = d => cordobas ? d.TIPO_CAMBIO : 1;
            return LineasPlanilla(db, Periodos(db, Texto(0), Texto(0), Numero(1)), Numero(1))
                .GroupBy(d => socios.ContainsKey(d.SOCIO) ? socios[d.SOCIO].AGENCIA : null).OrderBy(g => g.Key)
                .Select(g => new { AGENCIA = g.Key != null && agencias.ContainsKey(g.Key.Value) ? agencias[g.Key.Value] : null, SOCIOS = g.Count(),
                                   CUOTA_AHORRO = Math.Round(g.Sum(d => d.CUOTA_AHORRO * factor(d)), 2), APORTACION = Math.Round(g.Sum(d => d.APORTACION * factor(d)), 2),
                                   TOTAL_REGULAR = Math.Round(g.Sum(d => d.TOTAL_REGULAR * factor(d)), 2), TOTAL_ESCOLAR = Math.Round(g.Sum(d => d.TOTAL_ESCOLAR * factor(d)), 2), TOTAL_CAJA = Math.Round(g.Sum(d => d.TOTAL_CAJA * factor(d)), 2),
                                   AYUDA_FUNERAL = Math.Round(g.Sum(d => d.AYUDA_FUNERAL * factor(d)), 2), AYUDA_VOLUNTARIA = Math.Round(g.Sum(d => d.AYUDA_VOLUNTARIA * factor(d)), 2) }).ToList();
        }

        /// <summary>One row per instalment of the loan, with its member, amount and state.</summary>
        protected static IEnumerable Amortizacion(QuadeVanEntities db, int? prestamo)
        {
            var p = db.PRESTAMO.FirstOrDefault(x => x.ID == prestamo);
            if (p == null) return new object[0];
            var nombres = db.PERSONA.Where(s => s.ID == p.SOCIO).Select(s => s.NOMBRES).FirstOrDefault();
            return db.PRESTAMO_DETALLE.Where(d => d.PRESTAMO == p.ID).OrderBy(d => d.CANT_CUOTA).ToList()
                .Select(d => new { PRESTAMO = p.ID, p.SOCIO, NOMBRES = nombres, p.MONTO, p.TASA_INTERES, d.CANT_CUOTA, d.FECHA, d.CUOTA, d.AMORTIZACION, d.INTERES, d.SALDO_PRINCIPAL, d.PAGADA });
        }

        /// <summary>The loan with its member and guarantor (name, ID card, address) and the lawyer of spPersonal who
        /// certifies the documents.</summary>
        protected static IEnumerable DatosPrestamo(QuadeVanEntities db, int? prestamo)
        {
            var socios = Socios(db);
            var abogado = db.spPersonal().ToList().Select(f => f.ABOGADO).FirstOrDefault();
            return db.PRESTAMO.Where(p => p.ID == prestamo).ToList().Select(p => new
            {
                PRESTAMO = p.ID, p.SOCIO, NOMBRES = Nombre(socios, p.SOCIO), CEDULA = socios.ContainsKey(p.SOCIO) ? socios[p.SOCIO].CEDULA : null,
                DIRECCION = socios.ContainsKey(p.SOCIO) ? socios[p.SOCIO].DIRECCION : null,
                p.FIADOR, NOMBRES_FIADOR = Nombre(socios, p.FIADOR), CEDULA_FIADOR = p.FIADOR != null && socios.ContainsKey(p.FIADOR.Value) ? socios[p.FIADOR.Value].CEDULA : null,
                p.MONTO, p.TOTAL, p.PLAZO, p.TASA_INTERES, p.FECHA_INICIO, p.FECHA_FIN, ABOGADO = abogado
            }).ToList();
        }

        /// <summary>The signers of the forms (spPersonal): the credit committee or the board of directors.</summary>
        protected static IEnumerable Firmas(QuadeVanEntities db, bool comite)
        {
            return db.spPersonal().ToList().SelectMany(p => comite
                ? new[] { new { CARGO = p.CARGO_6, NOMBRE = p.COORDINADOR }, new { CARGO = p.CARGO_7, NOMBRE = p.SECRETARIO_COMITE },
                          new { CARGO = p.CARGO_8, NOMBRE = p.VOCAL1_COMITE }, new { CARGO = p.CARGO_9, NOMBRE = p.VOCAL2_COMITE },
                          new { CARGO = p.CARGO_10, NOMBRE = p.VOCAL3_COMITE } }
                : new[] { new { CARGO = p.CARGO_1, NOMBRE = p.PRESIDENTE }, new { CARGO = p.CARGO_2, NOMBRE = p.VICEPRESIDENTE },
                          new { CARGO = p.CARGO_3, NOMBRE = p.TESORERO_CONSEJO }, new { CARGO = p.CARGO_4, NOMBRE = p.SECRETARIO_CONSEJO },
                          new { CARGO = p.CARGO_5, NOMBRE = p.VOCAL_CONSEJO } });
        }
    }

    /// <summary>A cash receipt (CAJA) of the receipt number and series in parameters 0 and 1: one row per line
    /// (CAJA_DETALLE), or the receipt alone when it has no lines.</summary>
    public abstract class ReporteComprobante : Reporte
    {
        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            string id = Texto(0), consecutivo = Texto(1);
            var caja = db.CAJA.Where(c => c.ID == id && c.CONSECUTIVO == consecutivo).ToList();
            var lineas = db.CAJA_DETALLE.Where(d => d.ID_CAJA == id && d.CONSECUTIVO == consecutivo).OrderBy(d => d.ID).ToList();
            var socios = Socios(db);
            return caja.SelectMany(c => (lineas.Count > 0 ? lineas : new List<CAJA_DETALLE> { null }).Select(d => new
            {
                RECIBO = c.ID, c.CONSECUTIVO, c.FECHA_TRANSACCION, c.SOCIO, NOMBRES = Nombre(socios, c.SOCIO), c.CONCEPTO,
                c.CORDOBA, c.DOLAR, c.TIPO_CAMBIO, c.ANULADA,
                PRESTAMO = d == null ? null : d.PRESTAMO, CUOTA = d == null ? (int?)null : d.CUOTA, PERIODO = d == null ? null : d.PERIODO,
                CANTIDAD = d == null ? null : d.CANTIDAD, INTERES = d == null ? null : d.INTERES, SALDO_ACTUAL = d == null ? null : d.SALDO_ACTUAL
            }));
        }
    }

    /// <summary>The account statements (ESTADO_CUENTA, written by spEstadoCuenta) of the pay type TipoPago under period ID
    /// parameter 0, of member parameter 3 (every member when 0, as GenerarEstadoCuenta reads it).</summary>
    public abstract class ReporteEstadoCuenta : Reporte
    {
        protected int TipoPago { get; set; }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            string periodo = Texto(0);
            int? socio = Numero(3);
            var tipo = db.TIPO_PAGO.Where(t => t.ID == TipoPago).Select(t => t.DESCRIPCION).FirstOrDefault();
            return db.ESTADO_CUENTA.Where(e => e.PERIODO == periodo && e.TIPO_PAGO == tipo).ToList().Where(e => socio == 0 || e.SOCIO == socio).OrderBy(e => e.SOCIO)
                .Select(e => new { e.SOCIO, e.NO_EMPLEADO, e.NOMBRES, e.AGENCIA, e.PERIODODESC, e.PERIODOACTUALIZADO, e.APORTACION_CUOTA, e.ACUMULADO_APORTACION,
                                   e.AHORRO_CUOTA, e.AHORRO_APLICACION, e.ACUMULADO_AHORRO, e.PRESTAMOS_NEW, e.ABONO_PRESTAMOS, e.SALDO_PRESTAMOS }).ToList();
        }
    }

    /// <summary>A row of spPlanilla_Consolidada_cordoba / _dolar: a deduction and its total.</summary>
    public class Consolidado
    {
        public string CONCEPTO { get; set; }
        public decimal MONTO { get; set; }
    }
}
