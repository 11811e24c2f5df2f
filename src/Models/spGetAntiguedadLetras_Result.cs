/*
 * Holds one row pairing a member's name and start date with optional elapsed-time figures.
 */
namespace QuadeVan.Models
{
    using System;
    
    public class spGetAntiguedadLetras_Result
    {
        public int ID { get; set; }
        public string NOMBRES { get; set; }
        public System.DateTime FECHA_INGRESO { get; set; }
        /// <summary>
        /// The three figures are nullable doubles. Nothing here computes them from FECHA_INGRESO or
        /// from each other.
        /// </summary>
        public Nullable<double> dias { get; set; }
        public Nullable<double> meses { get; set; }
        public Nullable<double> años { get; set; }
    }
}
