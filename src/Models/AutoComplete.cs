using System;

namespace QuadeVan.Models
{
    /// <summary>
    /// Rows of the member search boxes: the member's data, plus what each search adds.
    /// </summary>
    public abstract class AutoCompleteSocio
    {
        public int Id { get; set; }
        public string Empleado { get; set; }
        public string Cedula { get; set; }
        public string Name { get; set; }
        public decimal Salario { get; set; }
        public decimal Cuota { get; set; }
        public int Tipo_Pago { get; set; }
    }

    public class AutoCompleteCustom : AutoCompleteSocio
    {
        public Nullable<int> antiguedad { get; set; }
    }

    public class AutoCompleteCaja : AutoCompleteSocio
    {
        public int aportacion { get; set; }
    }

    public class AutoCompleteAhorro : AutoCompleteSocio
    {
        public int ahorro { get; set; }
    }
}
