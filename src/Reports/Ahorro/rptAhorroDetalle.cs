using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Ahorro
{
    /// <summary>The movements of savings account parameter 0 (AHORRO.ID), oldest first, from spReporteAhorroDetalle (its EF import keeps
    /// only a count, so its rows are read with SqlQuery), with the running balance (deposits "E" add, withdrawals "S" take).</summary>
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
            if (socio == null) return new object[0];
            var nombre = Nombre(Socios(db), socio);
            decimal saldo = 0;
            return db.Database.SqlQuery<AHORRO_DETALLE>("SELECT * FROM \"spReporteAhorroDetalle\"(@p0, NULL, NULL, NULL, NULL)", ahorro).ToList()
                .Select(d => new { d.AHORRO, SOCIO = socio, NOMBRES = nombre, d.FECHA_TRANSACCION, d.TRANSACCION, d.CONCEPTO, d.MONTO,
                                   SALDO = saldo += d.TRANSACCION == "S" ? -d.MONTO : d.MONTO, d.PERIODO, d.ROC, d.CONSECUTIVO }).ToList();
        }
    }
}
