namespace QuadeVan.Utilidades
{
    public static class stm3w_Enums
    {
        /// <summary>
        /// Cash-desk transactions (TRANSACCION_CAJA.ID_TRANSACCION_CAJA) that payroll posts.
        /// </summary>
        public enum EnumTransaccionCaja
        {
            PTA_FUNERAL = 4,
            PTA_CAJA = 6,
            DEPOSITO_AHORRO = 7,
            APORTACION = 10
        }
    }
}
