/*
 * Holds a single row of titles and names in fixed positions, followed by three unnumbered groups
 * of strings. It has no logic, so any pairing between positions exists only in how the row is
 * filled and read.
 */
namespace QuadeVan.Models
{
    public class spPersonal_Result
    {
        public int ID { get; set; }
        /// <summary>
        /// The fields alternate between a CARGO_n title and the name that follows it, for n from 1
        /// to 14. Reordering or dropping one breaks that pairing for anyone reading the fields by
        /// position.
        /// </summary>
        public string CARGO_1 { get; set; }
        public string PRESIDENTE { get; set; }
        public string CARGO_2 { get; set; }
        public string VICEPRESIDENTE { get; set; }
        public string CARGO_3 { get; set; }
        public string TESORERO_CONSEJO { get; set; }
        public string CARGO_4 { get; set; }
        public string SECRETARIO_CONSEJO { get; set; }
        public string CARGO_5 { get; set; }
        public string VOCAL_CONSEJO { get; set; }
        public string CARGO_6 { get; set; }
        public string COORDINADOR { get; set; }
        public string CARGO_7 { get; set; }
        public string SECRETARIO_COMITE { get; set; }
        public string CARGO_8 { get; set; }
        public string VOCAL1_COMITE { get; set; }
        public string CARGO_9 { get; set; }
        public string VOCAL2_COMITE { get; set; }
        public string CARGO_10 { get; set; }
        public string VOCAL3_COMITE { get; set; }
        public string CARGO_11 { get; set; }
        public string SECRETARIA_OTRO { get; set; }
        public string CARGO_12 { get; set; }
        public string ABOGADO { get; set; }
        public string CARGO_13 { get; set; }
        public string CONTADOR { get; set; }
        public string CARGO_14 { get; set; }
        public string AUXILIAR { get; set; }
        /// <summary>
        /// CONSEJO1 to CONSEJO5, COMITE1 to COMITE5 and OTRO1 to OTRO4 have no CARGO partner.
        /// Nothing here links them to the titled fields above.
        /// </summary>
        public string CONSEJO1 { get; set; }
        public string CONSEJO2 { get; set; }
        public string CONSEJO3 { get; set; }
        public string CONSEJO4 { get; set; }
        public string CONSEJO5 { get; set; }
        public string COMITE1 { get; set; }
        public string COMITE2 { get; set; }
        public string COMITE3 { get; set; }
        public string COMITE4 { get; set; }
        public string COMITE5 { get; set; }
        /// <summary>
        /// The OTRO group has four slots, one fewer than the CONSEJO and COMITE groups.
        /// </summary>
        public string OTRO1 { get; set; }
        public string OTRO2 { get; set; }
        public string OTRO3 { get; set; }
        public string OTRO4 { get; set; }
    }
}
