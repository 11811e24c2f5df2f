using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace QuadeVan.Models
{
    public class spRptAnalisisCredito : XtraReport
    {
        public spRptAnalisisCredito()
        {
            DisplayName = "Análisis de crédito";
            Parameters.Add(new Parameter { Name = "Socio", Description = "Socio", Type = typeof(int) });
            Parameters.Add(new Parameter { Name = "GastoSoporteML", Description = "Gasto soporte ML", Type = typeof(decimal) });
            Parameters.Add(new Parameter { Name = "PrestamoSolicitado", Description = "Préstamo solicitado", Type = typeof(decimal) });
            Parameters.Add(new Parameter { Name = "CapacidadPago", Description = "Capacidad de pago", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "CapacidadAhorro", Description = "Capacidad por ahorro", Type = typeof(string) });
            Parameters.Add(new Parameter { Name = "RelacionGastoSM", Description = "Relación gasto / salario mensual", Type = typeof(string) });
        }
    }
}
