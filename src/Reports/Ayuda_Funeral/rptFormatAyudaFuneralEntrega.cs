/*
 * Finds the cash receipt by its ID and consecutive, then runs the delivery form procedure with
 * that receipt's member and pay type.
 */
using System.Collections;
using System.Linq;
using DevExpress.XtraReports.Parameters;
using QuadeVan.Models;

namespace QuadeVan.Reports.Ayuda_Funeral
{
    /// <summary>The funeral-aid delivery form of the cash receipt in parameters 0 and 1: spFormatEntrega_AyudaFuneral for its member and pay type.</summary>
    public class rptFormatAyudaFuneralEntrega : Reporte
    {
        public rptFormatAyudaFuneralEntrega()
        {
            DisplayName = "Entrega de ayuda funeral";
            Parameters.Add(new Parameter { Name = "pComprobante", Description = "Comprobante", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "pConsecutivo", Description = "Consecutivo", Type = typeof(string) });
        }

        protected override IEnumerable Filas(QuadeVanEntities db)
        {
            string id = Texto(0), consecutivo = Texto(1);
            var caja = db.CAJA.FirstOrDefault(c => c.ID == id && c.CONSECUTIVO == consecutivo);
            // An unknown receipt yields no rows, and the procedure is not called.
            if (caja == null) return new object[0];
            // A null pay type is passed as null; otherwise its number is passed as text.
            return db.spFormatEntrega_AyudaFuneral(caja.SOCIO, caja.TIPO_PAGO == null ? null : caja.TIPO_PAGO.ToString()).ToList();
        }
    }
}
