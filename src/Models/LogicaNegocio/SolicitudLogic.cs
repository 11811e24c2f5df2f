/*
 * Business rules over the QuadeVanEntities Entity Framework context: people and beneficiary
 * lookups, period IDs, per-member totals of savings, contributions and loan instalments, cash
 * denomination records, sequence codes and payroll alerts. Contribution totals divide each amount
 * by the exchange rate from GetTipoCambio for the end date of its period, so they come out in that
 * rate's unit. ActualizarConsecutivo stores the code that ProximoCodigo produces, and
 * GuardarDenominacion saves the entity that InsertaDenominacion builds. DispensarIntereses gathers
 * instalment data and calls Ahorros and MontoPrestamo. Nearly every total treats a null member id
 * as 0, because a null int? prints as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuadeVan.Models.LogicaNegocio
{
    /// <summary>
    /// Instance members depend on the context made in the constructor. Static members each create
    /// their own QuadeVanEntities, so they share no context or tracked entities with an instance or
    /// with each other.
    /// </summary>
    public class SolicitudLogic
    {
        /// <summary>
        /// Created by the constructor and read only by Cedula; no other member of this class uses
        /// it.
        /// </summary>
        private QuadeVanEntities db;
        /// <summary>
        /// Returns at most 10 people whose NOMBRES contain the given text, in NOMBRES order; the
        /// filter and the limit run in the database before ToList.
        /// </summary>
        public List<PERSONA> Buscar(string nombre)
        {
            using (QuadeVanEntities dbsis = new QuadeVanEntities())
            {
                // With lazy loading and proxies off, the entities are plain objects whose
                // navigation properties stay unloaded, so reading them after the context is
                // disposed makes no further database call.
                dbsis.Configuration.LazyLoadingEnabled = false;
                dbsis.Configuration.ProxyCreationEnabled = false;

                var personalist = (from p in dbsis.PERSONA orderby p.NOMBRES where p.NOMBRES.Contains(nombre) select p).Take(10).ToList();


                return personalist;
            }
        }

        /// <summary>
        /// Returns the lowest ID of a PERIODO whose NUMERO, a slash and YEAR joined as text equal
        /// Periodo and whose TIPO_PAGO matches, or null when no row matches.
        /// </summary>
        public static string PeriodoSistemaUno( int Tipo_pago, string Periodo)
        {
            using (QuadeVanEntities db = new QuadeVanEntities())
            {
                // The concatenation is built inside the query, so Periodo must use exactly the
                // same text form, for example NUMERO 3 joined with a YEAR value as "3/" followed
                // by that year.
                var periodo = (from p in db.PERIODO orderby p.ID where p.NUMERO + "/" + p.YEAR == Periodo && p.TIPO_PAGO == Tipo_pago select p.ID).FirstOrDefault();
                return periodo;
            }
        }
        /// <summary>
        /// Reports whether a beneficiary of the given type has this CEDULA: "NO EXISTE" when no row
        /// matches or the stored value is empty, otherwise "IGUAL" or "DIFERENTE" depending on an
        /// ordinal comparison in C# with the input.
        /// </summary>
        public string Cedula(string Cedula, int Tipo)
        {
            string CedulaMsg = "NO EXISTE";
            var cedulaEncontrada = (from p in db.BENEFICIARIOS where p.CEDULA == Cedula && p.TIPO_BENEFICIARIO == Tipo select p.CEDULA).FirstOrDefault();
            if (!string.IsNullOrEmpty(cedulaEncontrada))
            {
                // The query already filtered on equality in the database, but this comparison runs
                // in .NET, so the answer depends on how both comparisons treat the same text.
                if (cedulaEncontrada != Cedula)
                {
                    CedulaMsg = "DIFERENTE";
                }
                else
                {
                    CedulaMsg = "IGUAL";
                }
            }
            return CedulaMsg;
        }
        /// <summary>
        /// Savings balance (SALDO_ACTUAL) of the member's AHORRO row; 0 when socio is null or the
        /// member has no AHORRO row.
        /// </summary>
        public static decimal Ahorros(int? socio)

        {
            QuadeVanEntities db = new QuadeVanEntities(); {
                decimal Total = 0;
                // A null int? gives an empty string from ToString, so this test is a null check on
                // socio.
                if (!string.IsNullOrEmpty(socio.ToString()))
                {
                    // No order is applied, so if a member had several AHORRO rows the one returned
                    // is whichever the database yields first.
                    Total = (from A in db.AHORRO where A.SOCIO == socio select A.SALDO_ACTUAL).FirstOrDefault();
                }
                else { Total = 0; }
                return Total;
            }
        }

        /// <summary>
        /// Gathers a loan's instalments and the member's payment data: ptmo is matched against the
        /// loan ID written as decimal text, and cant_cuotas caps how many unpaid instalments are
        /// read.
        /// </summary>
        public static decimal DispensarIntereses(string ptmo, int cant_cuotas, int socio)
        {
            decimal Valor = 0;
            QuadeVanEntities db = new QuadeVanEntities();
            int PagosAnio = 0;
            // The filter and Take run in the database before the results are sorted by ID, so with
            // no ordering before Take the database decides which unpaid rows fill the cap.
            var Detalle = (from c in db.PRESTAMO_DETALLE where c.PAGADA == "N" && c.PRESTAMO.ToString() == ptmo
                           select new
                           {
                               c.ID,
                               c.CUOTA,
                               c.CANT_CUOTA,
                               c.AMORTIZACION,
                               c.INTERES,
                               SALDO = c.SALDO_PRINCIPAL
                           })
            .Take(cant_cuotas).OrderBy(x => x.ID).ToList();


            var Pagadas = (from c in db.PRESTAMO_DETALLE
                           where c.PAGADA == "S" && c.PRESTAMO.ToString() == ptmo
                           select new { c.ID, c.CUOTA, c.CANT_CUOTA, c.AMORTIZACION, c.INTERES }).ToList();

            var Todas = (from c in db.PRESTAMO_DETALLE
                         where c.PRESTAMO.ToString() == ptmo
                         select new { c.ID, c.CUOTA, c.CANT_CUOTA, c.AMORTIZACION, c.INTERES }).ToList();

            // DIAS of the member's own payment type, reached through the TIPO_PAGO1 navigation; 0
            // when the member does not exist.
            var Dias = (from t in db.PERSONA where t.ID == socio select t.TIPO_PAGO1.DIAS).FirstOrDefault();
            var TipoPagoPrestamo = (from p in db.PRESTAMO where p.ID.ToString() == ptmo select p.TIPO_PAGO).FirstOrDefault();
            // DIAS of the payment type set on the loan itself, which can differ from the member's
            // own payment type.
            var DiasPrestamo = (from t in db.TIPO_PAGO where t.ID == TipoPagoPrestamo select t.DIAS).FirstOrDefault();



            // Throws DivideByZeroException when the member's payment type has DIAS equal to 0,
            // including when the member is not found and Dias is 0.
            PagosAnio = 365 / Convert.ToInt32(Dias);



            // The two tables below share one 15-column layout matching the PRESTAMO_DETALLE fields
            // plus PERIODO, so a row built for one fits the other.
            bool add = false;
            DataRow r = null;

            DataTable dt = new DataTable();

            dt.Columns.Add("ID", typeof(int));
            dt.Columns.Add("CUOTA", typeof(decimal));
            dt.Columns.Add("AMORTIZACION", typeof(decimal));
            dt.Columns.Add("INTERES", typeof(decimal));
            dt.Columns.Add("SALDO", typeof(decimal));
            dt.Columns.Add("CANT_CUOTA", typeof(int));
            dt.Columns.Add("USUARIO_MODIFICACION", typeof(string));
            dt.Columns.Add("FECHA_MODIFICACION", typeof(DateTime));
            dt.Columns.Add("PAGADA", typeof(string));
            dt.Columns.Add("FECHA_PAGO", typeof(DateTime));
            dt.Columns.Add("USUARIO_PAGO", typeof(string));
            dt.Columns.Add("ROC", typeof(int));
            dt.Columns.Add("TRANSACCION_CAJA", typeof(int));
            dt.Columns.Add("PRESTAMO", typeof(int));
            dt.Columns.Add("PERIODO", typeof(string));


            DataTable dt2 = new DataTable();

            dt2.Columns.Add("ID", typeof(int));
            dt2.Columns.Add("CUOTA", typeof(decimal));
            dt2.Columns.Add("AMORTIZACION", typeof(decimal));
            dt2.Columns.Add("INTERES", typeof(decimal));
            dt2.Columns.Add("SALDO", typeof(decimal));
            dt2.Columns.Add("CANT_CUOTA", typeof(int));
            dt2.Columns.Add("USUARIO_MODIFICACION", typeof(string));
            dt2.Columns.Add("FECHA_MODIFICACION", typeof(DateTime));
            dt2.Columns.Add("PAGADA", typeof(string));
            dt2.Columns.Add("FECHA_PAGO", typeof(DateTime));
            dt2.Columns.Add("USUARIO_PAGO", typeof(string));
            dt2.Columns.Add("ROC", typeof(int));
            dt2.Columns.Add("TRANSACCION_CAJA", typeof(int));
            dt2.Columns.Add("PRESTAMO", typeof(int));
            dt2.Columns.Add("PERIODO", typeof(string));

            // Both helpers open their own contexts; for a member with no AHORRO row or no ESTADO 6
            // loans they return 0.
            decimal Ahorro = QuadeVan.Models.LogicaNegocio.SolicitudLogic.Ahorros(socio);
            decimal PtmoActual = QuadeVan.Models.LogicaNegocio.SolicitudLogic.MontoPrestamo(socio);
            decimal MontoCuota = (from p in db.PERSONA where p.ID == socio select p.CUOTA_AHORRO).FirstOrDefault();

            double Cuota = Convert.ToDouble(MontoCuota);
            // Sum of the member's unpaid loan instalments plus the member's savings instalment, as
            // a double. For example, 1200 in unpaid instalments and CUOTA_AHORRO 300 give 1500.
            double Cuotaanual = Convert.ToDouble(PtmoActual) + Cuota;


            return Valor;
        }
        /// <summary>
        /// Builds a DENOMINACION_CAJA entity without saving it. FECHA_TRANSACCION and
        /// FECHA_CREACION come from two separate DateTime.Now reads, so they can differ by a tick.
        /// </summary>
        public static DENOMINACION_CAJA InsertaDenominacion(int transaccion, string idcaja, string consecutivo,
            string recibida, string entregada, int denominacion, int cantidad, string usuario)
        {
            DENOMINACION_CAJA deno = new DENOMINACION_CAJA
            {
                TRANSACCION_CAJA = transaccion,
                ID_CAJA = idcaja,
                CONSECUTIVO = consecutivo,
                DENOMINACION = denominacion,
                FECHA_TRANSACCION = DateTime.Now,
                CANTIDAD = cantidad,
                FECHA_CREACION = DateTime.Now,
                USUARIO_CREACION = usuario,
                RECIBIDA = recibida,
                ENTREGADA = entregada
            };
            return deno;
        }

        /// <summary>
        /// Saves one denomination row in its own context; a null cantidad skips the save entirely,
        /// while 0 is still saved.
        /// </summary>
        public static void GuardarDenominacion(int transaccion, string idcaja, string consecutivo,
            string recibida, string entregada, int denominacion, int? cantidad, string usuario)
        {
            if (!string.IsNullOrEmpty(cantidad.ToString()))
            {
                using (QuadeVanEntities dbsis = new QuadeVanEntities())
                {
                    var result = InsertaDenominacion(transaccion, idcaja, consecutivo, recibida, entregada, denominacion, Convert.ToInt32(cantidad), usuario);

                    dbsis.DENOMINACION_CAJA.Add(result);
                    dbsis.SaveChanges();
                }
            }

        }
        /// <summary>
        /// Stores in the CONSECUTIVOS row named by consecutivo the code that follows valor; an
        /// empty or null valor changes nothing.
        /// </summary>
        public static void ActualizarConsecutivo(string valor, string tipo, int transaccion, string consecutivo)
        {

            using (QuadeVanEntities db = new QuadeVanEntities())
            {

                if (!string.IsNullOrEmpty(valor))
                {
                    string next_consecutivo = "";
                    CONSECUTIVOS Consecutivo;
                    // One position more than valor is allowed, so a carry out of the first
                    // character lengthens the code. Example: "999" is followed by "1000".
                    next_consecutivo = SolicitudLogic.ProximoCodigo(valor, valor.Length + 1);

                    Consecutivo = db.CONSECUTIVOS.Where(p => p.CONSECUTIVO == consecutivo).FirstOrDefault();
                    // Marking the entry Modified makes SaveChanges write all of its columns, not
                    // only ULTIMO_VALOR.
                    db.Entry(Consecutivo).State = System.Data.Entity.EntityState.Modified;
                    Consecutivo.ULTIMO_VALOR = next_consecutivo;
                    try
                    {
                        db.SaveChanges();
                    }
                    catch (System.Data.Entity.Validation.DbEntityValidationException ex)
                    {
                        foreach (var entityValidationErrors in ex.EntityValidationErrors)
                        {
                            foreach (var validationError in entityValidationErrors.ValidationErrors)
                            {
                                var entidad = entityValidationErrors.Entry;
                                var nombreEntidad = entidad.Entity.GetType().Name;
                                var Mensaje = string.Format("Error '{0}' occurred in {1} at {2}",
                                    validationError.ErrorMessage, nombreEntidad, validationError.PropertyName);
                            }
                        }
                    }

                }
            };
        }
        /// <summary>
        /// Total of the member's paid contributions, each MONTO divided by the exchange rate on its
        /// period's FECHA_HASTA. For example, 5000 at rate 500 plus 2000 at rate 400 gives 10 + 5 =
        /// 15.
        /// </summary>
        public static decimal Aportaciones(int? socio)
        {
            QuadeVanEntities db = new QuadeVanEntities();
            decimal Total = 0;
            DataTable dt = new DataTable();

            DataColumn monto = dt.Columns.Add("MONTO", typeof(decimal));
            DataColumn fechaPeriodo = dt.Columns.Add("FECHA", typeof(DateTime));
            DataColumn tipoCambio = dt.Columns.Add("TIPO_CAMBIO", typeof(decimal));
            if (!string.IsNullOrEmpty(socio.ToString()))
            {
                int ID = (from A in db.APORTACION where A.SOCIO == socio select A.ID).FirstOrDefault();
                // The count only decides whether to load detail rows; a member with no paid rows
                // returns 0 without further queries.
                var Count = (from A in db.APORTACION join b in db.APORTACION_DETALLE on A.ID equals b.APORTACION where A.SOCIO == socio && b.PAGADO == "S" select b.ID).Count();
                if(Count > 0)
                {
                    var Periodos = (from A in db.APORTACION join b in db.APORTACION_DETALLE on A.ID equals b.APORTACION where A.SOCIO == socio && b.PAGADO == "S" select b).ToList();
                    foreach (APORTACION_DETALLE ap in Periodos)
                    {
                        // A detail row whose PERIODO matches no period gets the default DateTime,
                        // and GetTipoCambio then falls back to the latest rate or to 1.
                        var fecha = (from f in db.PERIODO where f.ID == ap.PERIODO select f.FECHA_HASTA).FirstOrDefault();
                        decimal Tipo_CambioP = GetTipoCambio(fecha);
                        DataRow dr = dt.NewRow();
                        dr["MONTO"] = ap.MONTO;
                        dr["FECHA"] = fecha;
                        dr["TIPO_CAMBIO"] = Tipo_CambioP;
                        dt.Rows.Add(dr);
                    }
                    if (dt.Rows.Count > 0)
                    { 
                        foreach (DataRow row in dt.Rows)
                        {
                            // GetTipoCambio never returns 0, so this division does not fail on a
                            // zero rate.
                            Total = Total + (Convert.ToDecimal(row["MONTO"]) / Convert.ToDecimal(row["TIPO_CAMBIO"]));
                        }
                    }

                }
                else { Total = 0; }
                
            }
            else { Total = 0; }
            return Total;
        }
        /// <summary>
        /// Same conversion as Aportaciones, but over the member's unpaid (PAGADO "N") contributions
        /// for one period.
        /// </summary>
        public static decimal AportacionesXPeriodo(int? socio, string periodo)
        {
            QuadeVanEntities db = new QuadeVanEntities();
            decimal Total = 0;
            DataTable dt = new DataTable();

            DataColumn monto = dt.Columns.Add("MONTO", typeof(decimal));
            DataColumn fechaPeriodo = dt.Columns.Add("FECHA", typeof(DateTime));
            DataColumn tipoCambio = dt.Columns.Add("TIPO_CAMBIO", typeof(decimal));
            if (!string.IsNullOrEmpty(socio.ToString()))
            {
                int ID = (from A in db.APORTACION where A.SOCIO == socio select A.ID).FirstOrDefault();
                // This count covers unpaid rows in every period, while the list below filters by
                // periodo, so a member whose unpaid rows are all in other periods passes the check
                // and still totals 0.
                var Count = (from A in db.APORTACION join b in db.APORTACION_DETALLE on A.ID equals b.APORTACION where A.SOCIO == socio && b.PAGADO == "N" select b.ID).Count();
                if (Count > 0)
                {
                    var Periodos = (from A in db.APORTACION join b in db.APORTACION_DETALLE on A.ID equals b.APORTACION where A.SOCIO == socio && b.PAGADO == "N" && b.PERIODO == periodo select b).ToList();
                    foreach (APORTACION_DETALLE ap in Periodos)
                    {
                        var fecha = (from f in db.PERIODO where f.ID == ap.PERIODO select f.FECHA_HASTA).FirstOrDefault();
                        decimal Tipo_CambioP = GetTipoCambio(fecha);
                        DataRow dr = dt.NewRow();
                        dr["MONTO"] = ap.MONTO;
                        dr["FECHA"] = fecha;
                        dr["TIPO_CAMBIO"] = Tipo_CambioP;
                        dt.Rows.Add(dr);
                    }
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            Total = Total + (Convert.ToDecimal(row["MONTO"]) / Convert.ToDecimal(row["TIPO_CAMBIO"]));
                        }
                    }

                }
                else { Total = 0; }

            }
            else { Total = 0; }
            return Total;
        }

        /// <summary>
        /// When periodo is non-empty and a PLANILLA row exists for it, removes the active alerts
        /// for Origen and then adds one new active alert for that origin with DESTINO "PLANILLA".
        /// </summary>
        public static void ValidaProcesoPlanilla(string periodo, string nota, string Origen, string usuario)
        {
            QuadeVanEntities db = new QuadeVanEntities();
            if (!string.IsNullOrEmpty(periodo))
            {
                var result = (from p in db.PLANILLA
                              where p.PERIODO == periodo
                              select p).FirstOrDefault();
                if (result != null)
                {
                    var lstalerta = (from d in db.ALERTAS
                                     where d.ORIGEN == Origen && d.ACTIVA == "S"
                                     select d).ToList();
                    if (lstalerta != null)
                    {
                        // Each pass removes the first active alert still stored for Origen, not
                        // necessarily item, and saves at once. After as many passes as alerts were
                        // listed, every one of them is deleted.
                        foreach (var item in lstalerta)
                        {
                            var ID = (from d in db.ALERTAS
                                      where d.ORIGEN == Origen && d.ACTIVA == "S"
                                      select new
                                      {
                                          d.ID,
                                      }).FirstOrDefault();

                            var model = db.ALERTAS.Find(ID.ID);
                            db.ALERTAS.Remove(model);
                            db.SaveChanges();
                        }
                    }

                    // The new alert is added after the deletions, so it is not removed by the loop
                    // above and ends as the only active alert for Origen.
                    var al = new ALERTAS()
                    {
                        ACTIVA = "S",
                        FECHA_CREACION = DateTime.Now,
                        USUARIO_CREACION = usuario,
                        NOTA = nota,
                        ORIGEN = Origen,
                        DESTINO = "PLANILLA",
                    };

                    db.ALERTAS.Add(al);
                    db.SaveChanges();
                }
            }

        }
        /// <summary>
        /// Same conversion as Aportaciones over the member's unpaid contributions for one period.
        /// Here both the count and the list filter on periodo, so the count is exactly the number
        /// of rows summed.
        /// </summary>
        public static decimal AportacionesPeriodo(int? socio, string periodo)
        {
            QuadeVanEntities db = new QuadeVanEntities();
            decimal Total = 0;
            DataTable dt = new DataTable();

            DataColumn monto = dt.Columns.Add("MONTO", typeof(decimal));
            DataColumn fechaPeriodo = dt.Columns.Add("FECHA", typeof(DateTime));
            DataColumn tipoCambio = dt.Columns.Add("TIPO_CAMBIO", typeof(decimal));
            if (!string.IsNullOrEmpty(socio.ToString()) || !string.IsNullOrEmpty(periodo.ToString()))
            {
                int ID = (from A in db.APORTACION where A.SOCIO == socio select A.ID).FirstOrDefault();
                var Count = (from A in db.APORTACION join b in db.APORTACION_DETALLE on A.ID equals b.APORTACION where A.SOCIO == socio && b.PAGADO == "N" && b.PERIODO == periodo select b.ID).Count();
                if (Count > 0)
                {
                    var Periodos = (from A in db.APORTACION join b in db.APORTACION_DETALLE on A.ID equals b.APORTACION where A.SOCIO == socio && b.PAGADO == "N" && b.PERIODO == periodo select b).ToList();
                    foreach (APORTACION_DETALLE ap in Periodos)
                    {
                        var fecha = (from f in db.PERIODO where f.ID == ap.PERIODO select f.FECHA_HASTA).FirstOrDefault();
                        decimal Tipo_CambioP = GetTipoCambio(fecha);
                        DataRow dr = dt.NewRow();
                        dr["MONTO"] = ap.MONTO;
                        dr["FECHA"] = fecha;
                        dr["TIPO_CAMBIO"] = Tipo_CambioP;
                        dt.Rows.Add(dr);
                    }
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            Total = Total + (Convert.ToDecimal(row["MONTO"]) / Convert.ToDecimal(row["TIPO_CAMBIO"]));
                        }
                    }

                }
                else { Total = 0; }

            }
            else { Total = 0; }
            return Total;
        }

        /// <summary>
        /// Selling rate (VENTA) for the calendar day of fecha, ignoring time of day. A missing or
        /// zero rate falls back to the rate on the most recent FECHA in the table, and if that is
        /// also 0, to 1, so the result is never 0.
        /// </summary>
        public static decimal GetTipoCambio(DateTime fecha)

        {
            QuadeVanEntities db = new QuadeVanEntities();

            {
                decimal Tipo_CambioP = 0;

                // Comparing year, month and day separately matches any TIPO_CAMBIO row stamped at
                // any time on that day.
                Tipo_CambioP = (from t in db.TIPO_CAMBIO where (t.FECHA.Year == fecha.Year && t.FECHA.Month == fecha.Month && t.FECHA.Day == fecha.Day) select t.VENTA).FirstOrDefault();

                if (Tipo_CambioP == 0)
                {
                    // First requires at least one TIPO_CAMBIO row and throws
                    // InvalidOperationException on an empty table.
                    var ultima = (from x in db.TIPO_CAMBIO orderby x.FECHA descending select x).First();
                    DateTime ultimaFecha = ultima.FECHA;

                    // The latest day is queried again by calendar day, so when several rows share
                    // that day the first one the database returns is used, which may not be the
                    // row found above.
                    var Tipo_Cambio = (from t in db.TIPO_CAMBIO where (t.FECHA.Year == ultimaFecha.Year && t.FECHA.Month == ultimaFecha.Month && t.FECHA.Day == ultimaFecha.Day) select t.VENTA).FirstOrDefault();

                    if (Tipo_Cambio == 0)
                    {
                        Tipo_CambioP = 1;
                    }
                    else { Tipo_CambioP = Tipo_Cambio; }



                }
                return Tipo_CambioP;
            }
        }
        /// <summary>
        /// Number of the member's loans with ESTADO 6; 0 for a null socio.
        /// </summary>
        public static int CantPrestamo(int? socio)
        {
            QuadeVanEntities db = new QuadeVanEntities();
            int Total = 0;
            if (!string.IsNullOrEmpty(socio.ToString()))
            {
                Total = (from A in db.PRESTAMO where A.ESTADO == 6 && A.SOCIO == socio select A.ID).Count();
            }
            else { Total = 0; }
            return Total;
        }
        /// <summary>
        /// Number of the member's ESTADO 6 loans that have at least one paid instalment.
        /// </summary>
        public static int CantPrestamoRes(int? socio)
        {
            QuadeVanEntities db = new QuadeVanEntities();
            int Total = 0;
            if (!string.IsNullOrEmpty(socio.ToString()))
            {
                var query = (from p in db.PRESTAMO
                             where p.ESTADO == 6 && p.SOCIO == socio
                             join d in db.PRESTAMO_DETALLE on p.ID equals d.PRESTAMO
                             where d.PAGADA == "S"
                             select new { ID = p.ID }).ToList();
                // The join yields one row per paid instalment, so grouping by loan ID in memory
                // counts each loan once. For example, one loan with 3 paid instalments gives 3
                // rows and a count of 1.
                var queryDistinct = (from p in query
                                     group p by p.ID into g
                                     select g);
                Total = queryDistinct.Count();
            }
            else { Total = 0; }
            return Total;
        }
        /// <summary>
        /// Sum of CUOTA over every unpaid instalment of the member's ESTADO 6 loans; 0 when none
        /// is unpaid.
        /// </summary>
        public static decimal MontoPrestamo(int? socio)

        {
            QuadeVanEntities db = new QuadeVanEntities();
            {
                decimal Total = 0;


                if (!string.IsNullOrEmpty(socio.ToString()))
                {
                    int cont = (from A in db.PRESTAMO where A.ESTADO == 6 && A.SOCIO == socio select A.ID).Count();

                    // A loan that exists but has no unpaid instalments still produces an empty
                    // join, whose sum is 0.
                    if (cont > 0)
                    {
                        // The cast to decimal? lets the SQL SUM over no rows come back as null
                        // instead of failing, and ?? turns that null into 0.
                        Total = (from A in db.PRESTAMO
                                 join b in db.PRESTAMO_DETALLE.Where(x => x.PAGADA == "N") on A.ID equals b.PRESTAMO
                                 where A.ESTADO == 6 && A.SOCIO == socio
                                 select (decimal?)b.CUOTA).Sum() ?? 0;
                    }
                    else { Total = 0; }

                }
                else
                {
                    Total = 0;
                }
                return Total;
            }
        }
        /// <summary>
        /// Sum of CUOTA from the spGetCuotaPrestamo results for the member, keeping only rows whose
        /// PERIODO equals periodo and whose TIPO_PAGO equals tipopago.
        /// </summary>
        public static decimal PrestamoXPeriodo(int? socio, string periodo, int tipopago)
        {
            QuadeVanEntities db = new QuadeVanEntities();
            decimal Total = 0;


            if (!string.IsNullOrEmpty(socio.ToString()))
            {
                int cont = (from A in db.PRESTAMO where A.ESTADO == 6 && A.SOCIO == socio select A.ID).Count();

                if (cont > 0)
                {
                    // The stored procedure runs once for the member, and the PERIODO and TIPO_PAGO
                    // filters then run in memory over its rows.
                    var ptmos = (from t in db.spGetCuotaPrestamo(socio)

                                 where t.PERIODO == periodo.ToString() && t.TIPO_PAGO == tipopago
                                 select t).ToList();
                    if (ptmos.Count > 0)
                    {
                        Total = (from t in ptmos
                                 select t.CUOTA).Sum();

                    }
                    else { Total = 0; }

                }
                else { Total = 0; }

            }
            else
            {
                Total = 0;
            }
            return Total;
        }
        /// <summary>
        /// Outstanding principal (AMORTIZACION) across the unpaid instalments of the member's
        /// ESTADO 6 loans; 0 when none is unpaid.
        /// </summary>
        public static decimal MontoSoloPrestamo(int? socio)

        {
            QuadeVanEntities db = new QuadeVanEntities();
            decimal Total = 0;


            if (!string.IsNullOrEmpty(socio.ToString()))
            {

                int cont = (from A in db.PRESTAMO where A.ESTADO == 6 && A.SOCIO == socio select A.ID).Count();

                if (cont > 0)
                {
                    // Same join as MontoPrestamo, but summing AMORTIZACION, so the result leaves
                    // out the interest part of each unpaid instalment.
                    Total = (from A in db.PRESTAMO
                             join b in db.PRESTAMO_DETALLE.Where(x => x.PAGADA == "N") on A.ID equals b.PRESTAMO
                             where A.ESTADO == 6 && A.SOCIO == socio
                             select (decimal?)b.AMORTIZACION).Sum() ?? 0;
                }
                else { Total = 0; }

            }
            else
            {
                Total = 0;
            }
            return Total;
        }
        /// <summary>
        /// Outstanding interest across the unpaid instalments of the member's ESTADO 6 loans; 0 when
        /// none is unpaid.
        /// </summary>
        public static decimal MontoInteresea(int? socio)

        {
            QuadeVanEntities db = new QuadeVanEntities();
            decimal Total = 0;


            if (!string.IsNullOrEmpty(socio.ToString()))
            {

                int cont = (from A in db.PRESTAMO where A.ESTADO == 6 && A.SOCIO == socio select A.ID).Count();

                if (cont > 0)
                {
                    // Same join, summing only INTERES; together with MontoSoloPrestamo it covers
                    // the same unpaid instalments split into principal and interest.
                    Total = (from A in db.PRESTAMO
                             join b in db.PRESTAMO_DETALLE.Where(x => x.PAGADA == "N") on A.ID equals b.PRESTAMO
                             where A.ESTADO == 6 && A.SOCIO == socio
                             select (decimal?)b.INTERES).Sum() ?? 0;
                }
                else { Total = 0; }

            }
            else
            {
                Total = 0;
            }
            return Total;
        }
        /// <summary>
        /// Total CUOTA_REAL over the member's rows from spReestructuracion_saldo; 0 for a null
        /// socio or when no row matches.
        /// </summary>
        public static decimal MontoPrestamoRes(int? socio)
        {
            decimal Total = 0;
            QuadeVanEntities db = new QuadeVanEntities();

            if (!string.IsNullOrEmpty(socio.ToString()))
            {

                // The procedure takes no member argument, so it returns its full result and the
                // SOCIO filter runs in memory.
                var cuotas = db.spReestructuracion_saldo().Where(y => y.SOCIO == socio).ToList();

                var result = from x in cuotas
                             group x by x.PRESTAMO into y
                             select new { ID = y.Key, SALDO = y.Sum(x => x.CUOTA_REAL) };
                // Adding the per-loan sums gives the same total as adding every matching
                // CUOTA_REAL row directly; the grouping does not change the result.
                Total = result.AsEnumerable().Sum(o => o.SALDO);

            }
            else
            {
                Total = 0;
            }
            return Total;
        }
        /// <summary>
        /// Returns the code after psCodigoOriginal by adding one to its last character and carrying
        /// to the left. A null or empty input gives "1", and an input longer than pnLongitudMaxima
        /// comes back unchanged.
        /// </summary>
        public static string ProximoCodigo(string psCodigoOriginal, int pnLongitudMaxima)
        {
            char[] lsCeroChar = new char[50];
            string lsValorAuxiliar = "";
            if (string.IsNullOrEmpty(psCodigoOriginal))
                lsCeroChar = "1".ToCharArray();
            else
                try
                {
                    bool lBGenerarMayuscula = false;
                    bool lPasoFuera = true;
                    // The result is edited in a copy of the input, and the loop walks from the
                    // rightmost character; lPasoFuera stays true only while a carry still has to
                    // move left.
                    lsCeroChar = psCodigoOriginal.ToCharArray();
                    int lnLongitud = psCodigoOriginal.Length;
                    int lnContador = lnLongitud - 1;

                    if (pnLongitudMaxima < lnLongitud)
                        lsCeroChar = psCodigoOriginal.ToCharArray();
                    else
                        while (lnContador >= 0 && lPasoFuera)
                        {

                            char c = psCodigoOriginal[lnContador];
                            string lsCaracter = c.ToString()[0].ToString();
                            if (Char.IsDigit(lsCaracter[0]))
                            {
                                lBGenerarMayuscula = false;
                                // A 9 becomes 0 and carries; any other digit goes up by one and
                                // ends the loop. For example, "A9" becomes "A0", then the carry
                                // turns A into B, giving "B0".
                                if (lsCaracter.Equals("9"))
                                {
                                    lsValorAuxiliar = "0";
                                    lPasoFuera = true;
                                }
                                else
                                {
                                    lsValorAuxiliar = ((Convert.ToInt32(lsCaracter)) + 1).ToString();
                                    lPasoFuera = false;
                                }
                                lsCeroChar[lnContador] = char.Parse(lsValorAuxiliar);
                            }
                            else if (Char.IsLetter(lsCaracter[0]))
                            {
                                lBGenerarMayuscula = false;
                                // Z wraps to A and z wraps to a, carrying in both cases; any other
                                // letter moves to the next character code and ends the loop, so
                                // "ab" becomes "ac".
                                if (lsCaracter.Equals("Z"))
                                {
                                    lsCeroChar[lnContador] = 'A';
                                    lPasoFuera = true;
                                }
                                else if (lsCaracter.Equals("z"))
                                {
                                    lsCeroChar[lnContador] = 'a';
                                    lPasoFuera = true;
                                }
                                else
                                {
                                    lPasoFuera = false;
                                    lsCeroChar[lnContador] = (char)(lsCeroChar[lnContador] + 1);
                                }
                            }
                            else if (lsCaracter.Equals(Environment.NewLine))
                            {
                                lBGenerarMayuscula = true;
                                lPasoFuera = false;
                                if (Char.IsLower(lsCaracter[0]))
                                    lsValorAuxiliar = "A";
                                else
                                    lsValorAuxiliar = "a";
                                lsCeroChar[lnContador] = char.Parse(lsValorAuxiliar);
                            }
                            else if (lnContador == lnLongitud - 1)
                                lPasoFuera = true;

                            // A carry out of the first character lengthens the code only while it
                            // is shorter than pnLongitudMaxima. For example, "999" gives "000" and
                            // then "1000" when the maximum is 4, but when the maximum is 3 the
                            // original "999" is returned.
                            if (lnContador == 0 && lPasoFuera)
                            {
                                if (lsCeroChar.Length == pnLongitudMaxima)
                                    lsCeroChar = psCodigoOriginal.ToCharArray();
                                else if (!lBGenerarMayuscula)
                                {
                                    string col;
                                    // The prefix follows the last value set in a digit branch, so
                                    // a carry out of a leading 9 adds "1" in front.
                                    if (lsValorAuxiliar.Equals("0"))
                                        col = "1" + new string(lsCeroChar);
                                    else if (lsValorAuxiliar.Equals("A"))
                                        col = "A" + new string(lsCeroChar);
                                    else
                                        col = "a" + new string(lsCeroChar);

                                    lsCeroChar = col.ToCharArray();
                                }
                            }
                            lnContador--;
                        }
                }
                catch
                {
                }

            return new string(lsCeroChar);
        }
        /// <summary>
        /// The context created here is the one Cedula queries through the db field.
        /// </summary>
        public SolicitudLogic()
        { db = new QuadeVanEntities(); }
    }
}
