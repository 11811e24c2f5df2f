using System;
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Ahorro
{
    /// <summary>The movements of savings account parameter 0 (AHORRO.ID), oldest first, with the running balance (deposits "E" add, withdrawals "S" take).</summary>
    public class rptAhorroDetalle : Reporte
    {
        public rptAhorroDetalle()
        {
            DisplayName = "Detalle de ahorro";
            Parameters.Add(new Parameter { Name = "pAhorro", Description = "Cuenta de ahorro", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            int? ahorro = Numero(0);
            var socio = db.AHORRO.Where(a => a.ID == ahorro).Select(a => (int?)a.SOCIO).FirstOrDefault();
            var nombre = Nombre(Socios(db), socio);
            decimal saldo = 0;
            return db.AHORRO_DETALLE.Where(d => d.AHORRO == ahorro).ToList().OrderBy(d => d.FECHA_TRANSACCION).ThenBy(d => d.ID)
                .Select(d => new { d.AHORRO, SOCIO = socio, NOMBRES = nombre, d.FECHA_TRANSACCION, d.TRANSACCION, d.CONCEPTO, d.MONTO,
                                   SALDO = saldo += d.TRANSACCION == "S" ? -d.MONTO : d.MONTO, d.PERIODO, d.ROC, d.CONSECUTIVO }).ToList();
        }
    }
}
