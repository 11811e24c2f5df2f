/*
 * Entity Framework DbContext that exposes three sets and wraps three stored procedures as methods.
 * Each wrapper turns its arguments into named ObjectParameters, sending a typed null when an
 * argument is null. It then runs the mapped function import through the underlying ObjectContext
 * and returns the int that ExecuteFunction reports as rows affected. The model comes from mapping
 * metadata rather than from code conventions, so the connection string must carry that metadata.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Objects;
    
    public partial class SOFTLAND_VALVONIXEntities : DbContext
    {
        /// <summary>
        /// The parameterless constructor takes its connection string from the config entry named
        /// SOFTLAND_VALVONIXEntities, so that entry must exist at runtime.
        /// </summary>
        public SOFTLAND_VALVONIXEntities()
            : base("name=SOFTLAND_VALVONIXEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building the model by convention; if the
            // connection string lacks mapping metadata, model creation fails with this exception
            // instead of guessing a schema.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<ASIENTO_DE_DIARIO> ASIENTO_DE_DIARIO { get; set; }
        public virtual DbSet<DIARIO> DIARIO { get; set; }
        public virtual DbSet<TIPO_CAMBIO_HIST> TIPO_CAMBIO_HIST { get; set; }
    
        /// <summary>
        /// Passes one detail line to spInsertRevaloDetDiario; CONSECUTIVO and the four debit and
        /// credit amounts are nullable, and null values reach the procedure as database nulls.
        /// </summary>
        public virtual int spInsertRevaloDetDiario(string aSIENTO, Nullable<int> cONSECUTIVO, string cUENTA_CONTABLE, string fUENTE, string rEFERENCIA, Nullable<decimal> dEBITO_LOC, Nullable<decimal> dEBITO_DOL, Nullable<decimal> cREDITO_LOC, Nullable<decimal> cREDITO_DOL)
        {
            // A null argument still yields a parameter, typed by the type overload, so all nine
            // names are always sent; each name must match the function import's parameter names.
            var aSIENTOParameter = aSIENTO != null ?
                new ObjectParameter("ASIENTO", aSIENTO) :
                new ObjectParameter("ASIENTO", typeof(string));
    
            var cONSECUTIVOParameter = cONSECUTIVO.HasValue ?
                new ObjectParameter("CONSECUTIVO", cONSECUTIVO) :
                new ObjectParameter("CONSECUTIVO", typeof(int));
    
            var cUENTA_CONTABLEParameter = cUENTA_CONTABLE != null ?
                new ObjectParameter("CUENTA_CONTABLE", cUENTA_CONTABLE) :
                new ObjectParameter("CUENTA_CONTABLE", typeof(string));
    
            var fUENTEParameter = fUENTE != null ?
                new ObjectParameter("FUENTE", fUENTE) :
                new ObjectParameter("FUENTE", typeof(string));
    
            var rEFERENCIAParameter = rEFERENCIA != null ?
                new ObjectParameter("REFERENCIA", rEFERENCIA) :
                new ObjectParameter("REFERENCIA", typeof(string));
    
            var dEBITO_LOCParameter = dEBITO_LOC.HasValue ?
                new ObjectParameter("DEBITO_LOC", dEBITO_LOC) :
                new ObjectParameter("DEBITO_LOC", typeof(decimal));
    
            var dEBITO_DOLParameter = dEBITO_DOL.HasValue ?
                new ObjectParameter("DEBITO_DOL", dEBITO_DOL) :
                new ObjectParameter("DEBITO_DOL", typeof(decimal));
    
            var cREDITO_LOCParameter = cREDITO_LOC.HasValue ?
                new ObjectParameter("CREDITO_LOC", cREDITO_LOC) :
                new ObjectParameter("CREDITO_LOC", typeof(decimal));
    
            var cREDITO_DOLParameter = cREDITO_DOL.HasValue ?
                new ObjectParameter("CREDITO_DOL", cREDITO_DOL) :
                new ObjectParameter("CREDITO_DOL", typeof(decimal));
    
            // Parameters are passed in the declared order; the returned int is the rows-affected
            // count, not a value the procedure selects.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("spInsertRevaloDetDiario", aSIENTOParameter, cONSECUTIVOParameter, cUENTA_CONTABLEParameter, fUENTEParameter, rEFERENCIAParameter, dEBITO_LOCParameter, dEBITO_DOLParameter, cREDITO_LOCParameter, cREDITO_DOLParameter);
        }
    
        /// <summary>
        /// Passes an ASIENTO, the COSTO_LOC and COSTO_DOL amounts and a date to
        /// spInsertRevaloDiarioWeb; a null fECHA, for example, is sent as a DateTime-typed null
        /// rather than left out.
        /// </summary>
        public virtual int spInsertRevaloDiarioWeb(string aSIENTO, Nullable<decimal> cOSTO_LOC, Nullable<decimal> cOSTO_DOL, Nullable<System.DateTime> fECHA)
        {
            var aSIENTOParameter = aSIENTO != null ?
                new ObjectParameter("ASIENTO", aSIENTO) :
                new ObjectParameter("ASIENTO", typeof(string));
    
            var cOSTO_LOCParameter = cOSTO_LOC.HasValue ?
                new ObjectParameter("COSTO_LOC", cOSTO_LOC) :
                new ObjectParameter("COSTO_LOC", typeof(decimal));
    
            var cOSTO_DOLParameter = cOSTO_DOL.HasValue ?
                new ObjectParameter("COSTO_DOL", cOSTO_DOL) :
                new ObjectParameter("COSTO_DOL", typeof(decimal));
    
            var fECHAParameter = fECHA.HasValue ?
                new ObjectParameter("FECHA", fECHA) :
                new ObjectParameter("FECHA", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("spInsertRevaloDiarioWeb", aSIENTOParameter, cOSTO_LOCParameter, cOSTO_DOLParameter, fECHAParameter);
        }
    
        /// <summary>
        /// Sends paquete and consecutivo to spUpdateWebPaquete; unlike the other wrappers, both
        /// values are text and either may be null.
        /// </summary>
        public virtual int spUpdateWebPaquete(string paquete, string consecutivo)
        {
            var paqueteParameter = paquete != null ?
                new ObjectParameter("paquete", paquete) :
                new ObjectParameter("paquete", typeof(string));
    
            var consecutivoParameter = consecutivo != null ?
                new ObjectParameter("consecutivo", consecutivo) :
                new ObjectParameter("consecutivo", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("spUpdateWebPaquete", paqueteParameter, consecutivoParameter);
        }
    }
}
