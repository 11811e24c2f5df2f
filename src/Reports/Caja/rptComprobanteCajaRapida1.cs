using System.Collections;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Caja
{
    /// <summary>The quick-cash loan of parameter 0 (PRESTAMO.ID, as Aplicar_Credito answers it) and its instalments.</summary>
    public class rptComprobanteCajaRapida1 : Reporte
    {
        public rptComprobanteCajaRapida1()
        {
            DisplayName = "Comprobante de caja rápida";
            Parameters.Add(new Parameter { Name = "pComprobante", Description = "Comprobante", Type = typeof(int) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            return Amortizacion(db, Numero(0));
        }
    }
}
