/*
 * Person row that AHORRO, BENEFICIARIOS, CAJA and PRESTAMO point to through their references. It
 * holds identity, employment, pay and contact fields plus links for AGENCIA, DEPARTAMENTO and
 * TIPO_PAGO. The constructor starts its BENEFICIARIOS set empty.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Collections.Generic;
    
    public class PERSONA
    {
        public PERSONA()
        {
            this.BENEFICIARIOS = new HashSet<BENEFICIARIOS>();
        }
    
        public int ID { get; set; }
        public string NO_EMPLEADO { get; set; }
        public string CEDULA { get; set; }
        public string NOMBRES { get; set; }
        public string ESTADO { get; set; }
        public string SEXO { get; set; }
        /// <summary>
        /// FECHA_INGRESO is required while FECHA_BAJA is nullable, so null leaves the row with no
        /// end date.
        /// </summary>
        public System.DateTime FECHA_INGRESO { get; set; }
        public Nullable<System.DateTime> FECHA_BAJA { get; set; }
        public string CUENTA_BANCARIA { get; set; }
        /// <summary>
        /// CUOTA_AHORRO and SALARIO are required decimals that default to 0 on a new object.
        /// </summary>
        public decimal CUOTA_AHORRO { get; set; }
        public decimal SALARIO { get; set; }
        public string DIRECCION { get; set; }
        /// <summary>
        /// DEPARTAMENTO, MUNICIPIO and AGENCIA are nullable ints, and only MUNICIPIO has no
        /// matching reference property.
        /// </summary>
        public Nullable<int> DEPARTAMENTO { get; set; }
        public Nullable<int> MUNICIPIO { get; set; }
        public string CELULAR { get; set; }
        public string TELEFONO { get; set; }
        public string ESTADO_CIVIL { get; set; }
        public int TIPO_PAGO { get; set; }
        public Nullable<int> AGENCIA { get; set; }
        /// <summary>
        /// This AYUDA_FUNERAL is a string, unrelated to the AYUDA_FUNERAL class of the same name.
        /// </summary>
        public string AYUDA_FUNERAL { get; set; }
        public string USUARIO_CREACION { get; set; }
        public Nullable<System.DateTime> FECHA_CREACION { get; set; }
        public string USUARIO_MODIFICACION { get; set; }
        public Nullable<System.DateTime> FECHA_MODIFICACION { get; set; }
    
        public virtual AGENCIA AGENCIA1 { get; set; }
        public virtual DEPARTAMENTO DEPARTAMENTO1 { get; set; }
        public virtual TIPO_PAGO TIPO_PAGO1 { get; set; }
        public virtual ICollection<BENEFICIARIOS> BENEFICIARIOS { get; set; }
    }
}
