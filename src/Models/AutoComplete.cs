using System;

namespace QuadeVan.Models
{
    /// <summary>
    /// Rows of the member search boxes.
    /// </summary>
    public class AutoCompleteCustom
    {
        public int Id { get; set; }
        public string Empleado { get; set; }
        public string Cedula { get; set; }
        public string Name { get; set; }
        public decimal Salario { get; set; }
        public decimal Cuota { get; set; }
        public int Tipo_Pago { get; set; }
        public Nullable<int> antiguedad { get; set; }
    }

    public class AutoCompleteCaja
    {
        public int Id { get; set; }
        public string Empleado { get; set; }
        public string Cedula { get; set; }
        public string Name { get; set; }
        public decimal Salario { get; set; }
        public decimal Cuota { get; set; }
        public int Tipo_Pago { get; set; }
        public int aportacion { get; set; }
    }

    public class AutoCompleteAhorro
    {
        public int Id { get; set; }
        public string Empleado { get; set; }
        public string Cedula { get; set; }
        public string Name { get; set; }
        public decimal Salario { get; set; }
        public decimal Cuota { get; set; }
        public int Tipo_Pago { get; set; }
        public int ahorro { get; set; }
    }
}
