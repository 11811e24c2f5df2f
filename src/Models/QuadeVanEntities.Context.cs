/*
 * Entity Framework 6 context that exposes the application's tables as entity sets and wraps stored
 * procedures as typed methods. DbContext fills the set properties when an instance is built. Each
 * procedure wrapper turns every argument into a named ObjectParameter, using a typed database null
 * when the argument is null, and then calls ObjectContext.ExecuteFunction with the function import
 * name. Wrappers typed ObjectResult stream rows or scalar values back. The int-returning ones run
 * the procedure for its effects and return a count. The sets and the wrappers share one connection
 * and one change tracker per instance.
 */
namespace QuadeVan.Models
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    
    /// <summary>
    /// One instance holds one connection and one change tracker. DbContext is not thread-safe, so
    /// an instance must not be shared across concurrent requests, and it should be disposed after
    /// use so its connection is released.
    /// </summary>
    public class QuadeVanEntities : DbContext
    {
        /// <summary>
        /// The "name=" form requires a QuadeVanEntities entry in the application config. If that
        /// entry is missing, construction fails instead of falling back to a default database, so a
        /// misconfigured host fails at first use.
        /// </summary>
        public QuadeVanEntities()
            : base("name=QuadeVanEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here means the model can never be built from these classes by convention.
            // It must come from the mapping metadata named in the connection string. If the config
            // entry is an ordinary provider connection string without that metadata, EF falls back
            // to calling this method and the first query fails with
            // UnintentionalCodeFirstException.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// The sets are virtual with public setters so DbContext can find and assign them during
        /// construction, which makes them non-null afterwards, and so test doubles can override
        /// them. Each property name must match an entity set in the mapping metadata. Renaming one
        /// here without changing the model breaks queries against that set.
        /// </summary>
        public virtual DbSet<AGENCIA> AGENCIA { get; set; }
        public virtual DbSet<AHORRO> AHORRO { get; set; }
        public virtual DbSet<APROBACION> APROBACION { get; set; }
        public virtual DbSet<ARQUEO> ARQUEO { get; set; }
        public virtual DbSet<ARQUEO_DETALLE> ARQUEO_DETALLE { get; set; }
        /// <summary>
        /// These sets are mapped like every other entity. Changes made through them are tracked and
        /// saved by the same SaveChanges call as the business tables.
        /// </summary>
        public virtual DbSet<AspNetRoles> AspNetRoles { get; set; }
        public virtual DbSet<AspNetUserClaims> AspNetUserClaims { get; set; }
        public virtual DbSet<AspNetUserLogins> AspNetUserLogins { get; set; }
        public virtual DbSet<AspNetUsers> AspNetUsers { get; set; }
        public virtual DbSet<BENEFICIARIOS> BENEFICIARIOS { get; set; }
        public virtual DbSet<CAMBIO_CAHORRO> CAMBIO_CAHORRO { get; set; }
        public virtual DbSet<CIERRE> CIERRE { get; set; }
        public virtual DbSet<CIERRE_DETALLE> CIERRE_DETALLE { get; set; }
        public virtual DbSet<CONFIGURACION> CONFIGURACION { get; set; }
        public virtual DbSet<DEPARTAMENTO> DEPARTAMENTO { get; set; }
        public virtual DbSet<DESEMBOLSO> DESEMBOLSO { get; set; }
        public virtual DbSet<ESTADO_PRESTAMO> ESTADO_PRESTAMO { get; set; }
        public virtual DbSet<LOG_NOTAS> LOG_NOTAS { get; set; }
        public virtual DbSet<MUNICIPIO> MUNICIPIO { get; set; }
        public virtual DbSet<PARENTESCO> PARENTESCO { get; set; }
        public virtual DbSet<PERSONAL> PERSONAL { get; set; }
        public virtual DbSet<PRESTAMO_CONFIG> PRESTAMO_CONFIG { get; set; }
        public virtual DbSet<PRESTAMO_SOLICITUD> PRESTAMO_SOLICITUD { get; set; }
        public virtual DbSet<PROFESION> PROFESION { get; set; }
        public virtual DbSet<REFERENCIA_PRESTAMO> REFERENCIA_PRESTAMO { get; set; }
        public virtual DbSet<REVALORIZACION> REVALORIZACION { get; set; }
        public virtual DbSet<TIPO_BENEFICIARIO> TIPO_BENEFICIARIO { get; set; }
        public virtual DbSet<TIPO_DEDUCCION> TIPO_DEDUCCION { get; set; }
        public virtual DbSet<TIPO_DENOMINACION> TIPO_DENOMINACION { get; set; }
        public virtual DbSet<TIPO_FONDO> TIPO_FONDO { get; set; }
        public virtual DbSet<TIPO_MONEDA> TIPO_MONEDA { get; set; }
        public virtual DbSet<TIPO_PAGO> TIPO_PAGO { get; set; }
        public virtual DbSet<TIPO_PRESTAMO> TIPO_PRESTAMO { get; set; }
        public virtual DbSet<TRANSACCION_CAJA> TRANSACCION_CAJA { get; set; }
        /// <summary>
        /// The order of these properties has no effect. EF discovers them by reflection, so an
        /// added set only needs the property and a matching entity set in the model.
        /// </summary>
        public virtual DbSet<APORTACION> APORTACION { get; set; }
        public virtual DbSet<PRESTAMO> PRESTAMO { get; set; }
        public virtual DbSet<ESTADO_CUENTA> ESTADO_CUENTA { get; set; }
        public virtual DbSet<AYUDA_VOLUNTARIA> AYUDA_VOLUNTARIA { get; set; }
        public virtual DbSet<AYUDA_VOLUNTARIA_DET> AYUDA_VOLUNTARIA_DET { get; set; }
        public virtual DbSet<PERIODO> PERIODO { get; set; }
        public virtual DbSet<PLANILLA> PLANILLA { get; set; }
        public virtual DbSet<LIQUIDACION> LIQUIDACION { get; set; }
        public virtual DbSet<PRESTAMO_DETALLE_TEMP> PRESTAMO_DETALLE_TEMP { get; set; }
        public virtual DbSet<PRESTAMO_TEMP> PRESTAMO_TEMP { get; set; }
        public virtual DbSet<CONSECUTIVOS> CONSECUTIVOS { get; set; }
        public virtual DbSet<AHORRO_DETALLE> AHORRO_DETALLE { get; set; }
        public virtual DbSet<APLICACION_AHORRO> APLICACION_AHORRO { get; set; }
        public virtual DbSet<APORTACION_DETALLE> APORTACION_DETALLE { get; set; }
        public virtual DbSet<DENOMINACION_CAJA> DENOMINACION_CAJA { get; set; }
        public virtual DbSet<PLANILLA_DETALLE> PLANILLA_DETALLE { get; set; }
        public virtual DbSet<NOTAS> NOTAS { get; set; }
        public virtual DbSet<TIPO_CAMBIO> TIPO_CAMBIO { get; set; }
        public virtual DbSet<ACCION_SOCIO> ACCION_SOCIO { get; set; }
        public virtual DbSet<PERSONA> PERSONA { get; set; }
        public virtual DbSet<TIPO_ACCION> TIPO_ACCION { get; set; }
        public virtual DbSet<ACC_CAMBIO> ACC_CAMBIO { get; set; }
        public virtual DbSet<ALERTAS> ALERTAS { get; set; }
        public virtual DbSet<AYUDA_FUNERAL> AYUDA_FUNERAL { get; set; }
        public virtual DbSet<AYUDA_FUNERAL_DET> AYUDA_FUNERAL_DET { get; set; }
        public virtual DbSet<CAJA> CAJA { get; set; }
        public virtual DbSet<PRESTAMO_DETALLE> PRESTAMO_DETALLE { get; set; }
        public virtual DbSet<CAJA_DETALLE> CAJA_DETALLE { get; set; }
    
        /// <summary>
        /// The string passed to ExecuteFunction must match the function import name in the model
        /// exactly. An unknown name fails at call time, not at compile time. The procedure runs as
        /// soon as this method is called. The ObjectResult then streams the rows and can be
        /// enumerated only once, so callers that need the rows twice should copy them with ToList
        /// first.
        /// </summary>
        public virtual ObjectResult<SP_LISTADO_APROBACION_PRESTAMO_SOLICITUD_Result> SP_LISTADO_APROBACION_PRESTAMO_SOLICITUD()
        {
            // DbContext has no ExecuteFunction of its own. The cast to IObjectContextAdapter
            // reaches the underlying ObjectContext, which shares this instance's connection. The
            // same cast is repeated in every wrapper below.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<SP_LISTADO_APROBACION_PRESTAMO_SOLICITUD_Result>("SP_LISTADO_APROBACION_PRESTAMO_SOLICITUD");
        }
    
        /// <summary>
        /// The parameter is named "Socio" with a capital S here, while most other wrappers use
        /// "socio". The name has to match the parameter declared on this import, so each spelling
        /// must stay as it is.
        /// </summary>
        public virtual ObjectResult<spGetAntiguedadLetras_Result> spGetAntiguedadLetras(Nullable<int> socio)
        {
            // This ternary is the null rule used by every wrapper. A value becomes a parameter
            // carrying that value. A null becomes a parameter that carries only the type int,
            // which the provider sends as a typed database null. For example,
            // spGetAntiguedadLetras(7) sends Socio = 7, while spGetAntiguedadLetras(null) sends
            // Socio as NULL of type int rather than leaving the argument out.
            var socioParameter = socio.HasValue ?
                new ObjectParameter("Socio", socio) :
                new ObjectParameter("Socio", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spGetAntiguedadLetras_Result>("spGetAntiguedadLetras", socioParameter);
        }
    
        /// <summary>
        /// The result is a sequence of nullable decimals, not a single number. Callers usually take
        /// the first element, and that element may itself be null, or the sequence may be empty if
        /// the procedure selects no row. Using First on an empty result throws; FirstOrDefault
        /// returns null.
        /// </summary>
        public virtual ObjectResult<Nullable<decimal>> spGetAyudaFuneralPend(Nullable<int> socio)
        {
            var socioParameter = socio.HasValue ?
                new ObjectParameter("socio", socio) :
                new ObjectParameter("socio", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<decimal>>("spGetAyudaFuneralPend", socioParameter);
        }
    
        /// <summary>
        /// This wrapper takes no arguments, so the whole set the procedure selects comes back. The
        /// rows are materialized into spGetListaEstadoCuenta_Result objects as they are enumerated.
        /// These objects are not tracked by the context.
        /// </summary>
        public virtual ObjectResult<spGetListaEstadoCuenta_Result> spGetListaEstadoCuenta()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spGetListaEstadoCuenta_Result>("spGetListaEstadoCuenta");
        }
    
        /// <summary>
        /// Each of the three arguments is null-checked on its own. For example, spGetPeriodo(null,
        /// 2, 1) sends fecha as a typed DateTime null, pago = 2 and opcion = 1. The procedure's
        /// answer arrives as a sequence of strings, normally read with FirstOrDefault.
        /// </summary>
        public virtual ObjectResult<string> spGetPeriodo(Nullable<System.DateTime> fecha, Nullable<int> pago, Nullable<int> opcion)
        {
            var fechaParameter = fecha.HasValue ?
                new ObjectParameter("fecha", fecha) :
                new ObjectParameter("fecha", typeof(System.DateTime));
    
            var pagoParameter = pago.HasValue ?
                new ObjectParameter("pago", pago) :
                new ObjectParameter("pago", typeof(int));
    
            var opcionParameter = opcion.HasValue ?
                new ObjectParameter("opcion", opcion) :
                new ObjectParameter("opcion", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<string>("spGetPeriodo", fechaParameter, pagoParameter, opcionParameter);
        }
    
        /// <summary>
        /// Wrappers that return int use the non-generic ExecuteFunction. It reports a count of
        /// affected rows and discards any result set the procedure selects. The number depends on
        /// the procedure. With SQL Server, a procedure that sets NOCOUNT reports -1 instead of a
        /// row count.
        /// </summary>
        public virtual int spGetPrestamos_Socio(Nullable<int> socio, Nullable<int> periodo)
        {
            var socioParameter = socio.HasValue ?
                new ObjectParameter("socio", socio) :
                new ObjectParameter("socio", typeof(int));
    
            var periodoParameter = periodo.HasValue ?
                new ObjectParameter("periodo", periodo) :
                new ObjectParameter("periodo", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("spGetPrestamos_Socio", socioParameter, periodoParameter);
        }
    
        /// <summary>
        /// Like every ObjectResult wrapper, this one holds the data reader open until the result is
        /// fully enumerated or disposed. Running another query on the same context before then can
        /// fail unless the connection allows multiple active result sets.
        /// </summary>
        public virtual ObjectResult<spGetSaldosReestructurar_Result> spGetSaldosReestructurar(Nullable<int> prestamo)
        {
            var prestamoParameter = prestamo.HasValue ?
                new ObjectParameter("prestamo", prestamo) :
                new ObjectParameter("prestamo", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spGetSaldosReestructurar_Result>("spGetSaldosReestructurar", prestamoParameter);
        }
    
        /// <summary>
        /// The C# argument name fISCAL is only local. The parameter sent is "FISCAL", which must
        /// match the name on the import.
        /// </summary>
        public virtual ObjectResult<DIAS_ACTIVOS_Result> DIAS_ACTIVOS(Nullable<int> fISCAL)
        {
            var fISCALParameter = fISCAL.HasValue ?
                new ObjectParameter("FISCAL", fISCAL) :
                new ObjectParameter("FISCAL", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<DIAS_ACTIVOS_Result>("DIAS_ACTIVOS", fISCALParameter);
        }
    
        /// <summary>
        /// String arguments are null-checked with != null instead of HasValue. Any non-null string
        /// is passed unchanged, and only null becomes a typed string null. Here anio travels as an
        /// int and tipo as a string.
        /// </summary>
        public virtual int spBorrar_Cierre(Nullable<int> anio, string tipo)
        {
            var anioParameter = anio.HasValue ?
                new ObjectParameter("anio", anio) :
                new ObjectParameter("anio", typeof(int));
    
            var tipoParameter = tipo != null ?
                new ObjectParameter("tipo", tipo) :
                new ObjectParameter("tipo", typeof(string));
    
            // Procedures run this way bypass the change tracker. Pending changes in this context
            // are not saved first. Entities already loaded keep their old values even if the
            // procedure deletes or alters their rows, so callers should reload or use a fresh
            // context afterwards.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("spBorrar_Cierre", anioParameter, tipoParameter);
        }
    
        /// <summary>
        /// This wrapper and the two after it take the same single ANIO argument as a string, not an
        /// int. They differ only in the procedure called and the row type returned.
        /// </summary>
        public virtual ObjectResult<spListarTotalCalculoCadaSocioExcedente_Result> spListarTotalCalculoCadaSocioExcedente(string aNIO)
        {
            var aNIOParameter = aNIO != null ?
                new ObjectParameter("ANIO", aNIO) :
                new ObjectParameter("ANIO", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spListarTotalCalculoCadaSocioExcedente_Result>("spListarTotalCalculoCadaSocioExcedente", aNIOParameter);
        }
    
        public virtual ObjectResult<spListarTotalCalculoExcedente_Result> spListarTotalCalculoExcedente(string aNIO)
        {
            var aNIOParameter = aNIO != null ?
                new ObjectParameter("ANIO", aNIO) :
                new ObjectParameter("ANIO", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spListarTotalCalculoExcedente_Result>("spListarTotalCalculoExcedente", aNIOParameter);
        }
    
        public virtual ObjectResult<spListarTotalSocioCalculoExcedente_Result> spListarTotalSocioCalculoExcedente(string aNIO)
        {
            var aNIOParameter = aNIO != null ?
                new ObjectParameter("ANIO", aNIO) :
                new ObjectParameter("ANIO", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spListarTotalSocioCalculoExcedente_Result>("spListarTotalSocioCalculoExcedente", aNIOParameter);
        }
    
        /// <summary>
        /// The two dates are checked independently. For example, spPagosAfiliacion(d, null) sends
        /// desde = d and hasta as a typed DateTime null. Nothing on the C# side checks that desde
        /// is earlier than hasta.
        /// </summary>
        public virtual ObjectResult<spPagosAfiliacion_Result> spPagosAfiliacion(Nullable<System.DateTime> desde, Nullable<System.DateTime> hasta)
        {
            var desdeParameter = desde.HasValue ?
                new ObjectParameter("desde", desde) :
                new ObjectParameter("desde", typeof(System.DateTime));
    
            var hastaParameter = hasta.HasValue ?
                new ObjectParameter("hasta", hasta) :
                new ObjectParameter("hasta", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spPagosAfiliacion_Result>("spPagosAfiliacion", desdeParameter, hastaParameter);
        }
    
        /// <summary>
        /// This is a parameterless wrapper; the rows map to spPersonal_Result and stream as
        /// described for the first wrapper.
        /// </summary>
        public virtual ObjectResult<spPersonal_Result> spPersonal()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spPersonal_Result>("spPersonal");
        }
    
        /// <summary>
        /// This wrapper and spPlanilla_Consolidada_dolar build identical periodo and pago
        /// parameters. They differ only in the procedure name passed to ExecuteFunction. Both
        /// return the affected-row count, not the consolidated rows.
        /// </summary>
        public virtual int spPlanilla_Consolidada_cordoba(Nullable<int> periodo, Nullable<int> pago)
        {
            var periodoParameter = periodo.HasValue ?
                new ObjectParameter("periodo", periodo) :
                new ObjectParameter("periodo", typeof(int));
    
            var pagoParameter = pago.HasValue ?
                new ObjectParameter("pago", pago) :
                new ObjectParameter("pago", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("spPlanilla_Consolidada_cordoba", periodoParameter, pagoParameter);
        }
    
        public virtual int spPlanilla_Consolidada_dolar(Nullable<int> periodo, Nullable<int> pago)
        {
            var periodoParameter = periodo.HasValue ?
                new ObjectParameter("periodo", periodo) :
                new ObjectParameter("periodo", typeof(int));
    
            var pagoParameter = pago.HasValue ?
                new ObjectParameter("pago", pago) :
                new ObjectParameter("pago", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("spPlanilla_Consolidada_dolar", periodoParameter, pagoParameter);
        }
    
        /// <summary>
        /// Here the parameter is lower-case "socio", unlike spGetAntiguedadLetras. A null socio
        /// still sends the parameter, as a typed int null.
        /// </summary>
        public virtual ObjectResult<spPrestamosActivos_Result> spPrestamosActivos(Nullable<int> socio)
        {
            var socioParameter = socio.HasValue ?
                new ObjectParameter("socio", socio) :
                new ObjectParameter("socio", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spPrestamosActivos_Result>("spPrestamosActivos", socioParameter);
        }
    
        /// <summary>
        /// Both reestructuracion wrappers take no arguments and return different row types. They
        /// are separate imports with separate result classes.
        /// </summary>
        public virtual ObjectResult<spReestructuracion_Result> spReestructuracion()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spReestructuracion_Result>("spReestructuracion");
        }
    
        public virtual ObjectResult<spReestructuracion_saldo_Result> spReestructuracion_saldo()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spReestructuracion_saldo_Result>("spReestructuracion_saldo");
        }
    
        /// <summary>
        /// Five arguments mix three kinds of type, each with its own null rule. For example,
        /// spReporteAhorroDetalle(3, null, start, end, null) sends ahorro = 3, FechaInicio = start
        /// and FechaFin = end, and sends tipo and TIPOAHORRO as typed string nulls.
        /// </summary>
        public virtual int spReporteAhorroDetalle(Nullable<int> ahorro, string tipo, Nullable<System.DateTime> fechaInicio, Nullable<System.DateTime> fechaFin, string tIPOAHORRO)
        {
            var ahorroParameter = ahorro.HasValue ?
                new ObjectParameter("ahorro", ahorro) :
                new ObjectParameter("ahorro", typeof(int));
    
            var tipoParameter = tipo != null ?
                new ObjectParameter("tipo", tipo) :
                new ObjectParameter("tipo", typeof(string));
    
            var fechaInicioParameter = fechaInicio.HasValue ?
                new ObjectParameter("FechaInicio", fechaInicio) :
                new ObjectParameter("FechaInicio", typeof(System.DateTime));
    
            var fechaFinParameter = fechaFin.HasValue ?
                new ObjectParameter("FechaFin", fechaFin) :
                new ObjectParameter("FechaFin", typeof(System.DateTime));
    
            var tIPOAHORROParameter = tIPOAHORRO != null ?
                new ObjectParameter("TIPOAHORRO", tIPOAHORRO) :
                new ObjectParameter("TIPOAHORRO", typeof(string));
    
            // The parameters are passed in the same order they are built. Each ObjectParameter
            // carries its own name, so the names, not the positions, must match the import.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("spReporteAhorroDetalle", ahorroParameter, tipoParameter, fechaInicioParameter, fechaFinParameter, tIPOAHORROParameter);
        }
    
        /// <summary>
        /// This wrapper returns only the affected-row count. Any rows the procedure writes are not
        /// reflected in entities this context has already loaded, so LIQUIDACION or other data read
        /// before the call must be queried again.
        /// </summary>
        public virtual int spLiquidar(Nullable<int> socio, string usuario, Nullable<System.DateTime> fecha)
        {
            var socioParameter = socio.HasValue ?
                new ObjectParameter("socio", socio) :
                new ObjectParameter("socio", typeof(int));
    
            var usuarioParameter = usuario != null ?
                new ObjectParameter("usuario", usuario) :
                new ObjectParameter("usuario", typeof(string));
    
            var fechaParameter = fecha.HasValue ?
                new ObjectParameter("fecha", fecha) :
                new ObjectParameter("fecha", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("spLiquidar", socioParameter, usuarioParameter, fechaParameter);
        }
    
        /// <summary>
        /// As with spGetAyudaFuneralPend, the decimal arrives inside a sequence. The caller must
        /// handle both an empty result and a null first element.
        /// </summary>
        public virtual ObjectResult<Nullable<decimal>> spSaldo_Liquidar(Nullable<int> liquidacion)
        {
            var liquidacionParameter = liquidacion.HasValue ?
                new ObjectParameter("liquidacion", liquidacion) :
                new ObjectParameter("liquidacion", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<decimal>>("spSaldo_Liquidar", liquidacionParameter);
        }
    
        /// <summary>
        /// The two range bounds are sent as FECHAINICIAL and FECHAFINAL, and either can be a typed
        /// DateTime null.
        /// </summary>
        public virtual ObjectResult<spSaldoAgencias_Result> spSaldoAgencias(Nullable<System.DateTime> fECHAINICIAL, Nullable<System.DateTime> fECHAFINAL)
        {
            var fECHAINICIALParameter = fECHAINICIAL.HasValue ?
                new ObjectParameter("FECHAINICIAL", fECHAINICIAL) :
                new ObjectParameter("FECHAINICIAL", typeof(System.DateTime));
    
            var fECHAFINALParameter = fECHAFINAL.HasValue ?
                new ObjectParameter("FECHAFINAL", fECHAFINAL) :
                new ObjectParameter("FECHAFINAL", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spSaldoAgencias_Result>("spSaldoAgencias", fECHAINICIALParameter, fECHAFINALParameter);
        }
    
        /// <summary>
        /// The cutoff date and the transaction string are null-checked separately. For example,
        /// spSaldosAhorros(cutoff, null) sends FECHACORTE = cutoff and Transaccion as a typed
        /// string null.
        /// </summary>
        public virtual ObjectResult<spSaldosAhorros_Result> spSaldosAhorros(Nullable<System.DateTime> fECHACORTE, string transaccion)
        {
            var fECHACORTEParameter = fECHACORTE.HasValue ?
                new ObjectParameter("FECHACORTE", fECHACORTE) :
                new ObjectParameter("FECHACORTE", typeof(System.DateTime));
    
            var transaccionParameter = transaccion != null ?
                new ObjectParameter("Transaccion", transaccion) :
                new ObjectParameter("Transaccion", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spSaldosAhorros_Result>("spSaldosAhorros", fECHACORTEParameter, transaccionParameter);
        }
    
        /// <summary>
        /// This wrapper has the same shape as spSaldosAhorros. The second argument is sent under
        /// the name PAGADO as a string.
        /// </summary>
        public virtual ObjectResult<spSaldosAportaciones_Result> spSaldosAportaciones(Nullable<System.DateTime> fECHACORTE, string pAGADO)
        {
            var fECHACORTEParameter = fECHACORTE.HasValue ?
                new ObjectParameter("FECHACORTE", fECHACORTE) :
                new ObjectParameter("FECHACORTE", typeof(System.DateTime));
    
            var pAGADOParameter = pAGADO != null ?
                new ObjectParameter("PAGADO", pAGADO) :
                new ObjectParameter("PAGADO", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spSaldosAportaciones_Result>("spSaldosAportaciones", fECHACORTEParameter, pAGADOParameter);
        }
    
        /// <summary>
        /// Here periodo is a string, while spGetPrestamos_Socio and the planilla wrappers send
        /// periodo as an int. Each wrapper sends the type its own signature declares, so callers
        /// must convert the period to match.
        /// </summary>
        public virtual int spBorrar_Planilla(string periodo, Nullable<int> tipo_pago)
        {
            var periodoParameter = periodo != null ?
                new ObjectParameter("periodo", periodo) :
                new ObjectParameter("periodo", typeof(string));
    
            var tipo_pagoParameter = tipo_pago.HasValue ?
                new ObjectParameter("tipo_pago", tipo_pago) :
                new ObjectParameter("tipo_pago", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("spBorrar_Planilla", periodoParameter, tipo_pagoParameter);
        }
    
        /// <summary>
        /// The deduction wrappers from here on split by argument. Aportacion, Funeral and
        /// Voluntaria take a string periodo, and the three Pta wrappers take an int pago. Each
        /// returns its own row class.
        /// </summary>
        public virtual ObjectResult<spObtener_Deducciones_Aportacion_Result1> spObtener_Deducciones_Aportacion(string periodo)
        {
            var periodoParameter = periodo != null ?
                new ObjectParameter("periodo", periodo) :
                new ObjectParameter("periodo", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spObtener_Deducciones_Aportacion_Result1>("spObtener_Deducciones_Aportacion", periodoParameter);
        }
    
        public virtual ObjectResult<spObtener_Deducciones_Funeral_Result1> spObtener_Deducciones_Funeral(string periodo)
        {
            var periodoParameter = periodo != null ?
                new ObjectParameter("periodo", periodo) :
                new ObjectParameter("periodo", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spObtener_Deducciones_Funeral_Result1>("spObtener_Deducciones_Funeral", periodoParameter);
        }
    
        /// <summary>
        /// A null pago sends a typed int null rather than skipping the parameter.
        /// </summary>
        public virtual ObjectResult<spObtener_Deducciones_PtaCaja_Result1> spObtener_Deducciones_PtaCaja(Nullable<int> pago)
        {
            var pagoParameter = pago.HasValue ?
                new ObjectParameter("pago", pago) :
                new ObjectParameter("pago", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spObtener_Deducciones_PtaCaja_Result1>("spObtener_Deducciones_PtaCaja", pagoParameter);
        }
    
        public virtual ObjectResult<spObtener_Deducciones_PtaEscolar_Result1> spObtener_Deducciones_PtaEscolar(Nullable<int> pago)
        {
            var pagoParameter = pago.HasValue ?
                new ObjectParameter("pago", pago) :
                new ObjectParameter("pago", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spObtener_Deducciones_PtaEscolar_Result1>("spObtener_Deducciones_PtaEscolar", pagoParameter);
        }
    
        public virtual ObjectResult<spObtener_Deducciones_PtaRegular_Result1> spObtener_Deducciones_PtaRegular(Nullable<int> pago)
        {
            var pagoParameter = pago.HasValue ?
                new ObjectParameter("pago", pago) :
                new ObjectParameter("pago", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spObtener_Deducciones_PtaRegular_Result1>("spObtener_Deducciones_PtaRegular", pagoParameter);
        }
    
        public virtual ObjectResult<spObtener_Deducciones_Voluntaria_Result1> spObtener_Deducciones_Voluntaria(string periodo)
        {
            var periodoParameter = periodo != null ?
                new ObjectParameter("periodo", periodo) :
                new ObjectParameter("periodo", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spObtener_Deducciones_Voluntaria_Result1>("spObtener_Deducciones_Voluntaria", periodoParameter);
        }
    
        /// <summary>
        /// All three arguments can be null on their own. tc is sent as a decimal parameter, so its
        /// precision is passed through as given. The rows come back as spAplicacionPlanilla_Result.
        /// </summary>
        public virtual ObjectResult<spAplicacionPlanilla_Result> spAplicacionPlanilla(string periodo, Nullable<decimal> tc, Nullable<int> tipopago)
        {
            var periodoParameter = periodo != null ?
                new ObjectParameter("periodo", periodo) :
                new ObjectParameter("periodo", typeof(string));
    
            var tcParameter = tc.HasValue ?
                new ObjectParameter("tc", tc) :
                new ObjectParameter("tc", typeof(decimal));
    
            var tipopagoParameter = tipopago.HasValue ?
                new ObjectParameter("tipopago", tipopago) :
                new ObjectParameter("tipopago", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spAplicacionPlanilla_Result>("spAplicacionPlanilla", periodoParameter, tcParameter, tipopagoParameter);
        }
    
        /// <summary>
        /// This wrapper shares its row type with spAportacionesPeriodo_Socio. Both procedures must
        /// therefore return columns that map onto spAportacionesPeriodo_Socio_Result. periodoInicio
        /// is sent as a string and periodoFin as an int.
        /// </summary>
        public virtual ObjectResult<spAportacionesPeriodo_Socio_Result> spAportacionesPeriodo(string periodoInicio, Nullable<int> periodoFin)
        {
            var periodoInicioParameter = periodoInicio != null ?
                new ObjectParameter("periodoInicio", periodoInicio) :
                new ObjectParameter("periodoInicio", typeof(string));
    
            var periodoFinParameter = periodoFin.HasValue ?
                new ObjectParameter("periodoFin", periodoFin) :
                new ObjectParameter("periodoFin", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spAportacionesPeriodo_Socio_Result>("spAportacionesPeriodo", periodoInicioParameter, periodoFinParameter);
        }
    
        /// <summary>
        /// This wrapper takes the same arguments as spAportacionesPeriodo plus socio. For example,
        /// spAportacionesPeriodo_Socio(start, 5, 12) sends periodoInicio = start, periodoFin = 5
        /// and socio = 12.
        /// </summary>
        public virtual ObjectResult<spAportacionesPeriodo_Socio_Result> spAportacionesPeriodo_Socio(string periodoInicio, Nullable<int> periodoFin, Nullable<int> socio)
        {
            var periodoInicioParameter = periodoInicio != null ?
                new ObjectParameter("periodoInicio", periodoInicio) :
                new ObjectParameter("periodoInicio", typeof(string));
    
            var periodoFinParameter = periodoFin.HasValue ?
                new ObjectParameter("periodoFin", periodoFin) :
                new ObjectParameter("periodoFin", typeof(int));
    
            var socioParameter = socio.HasValue ?
                new ObjectParameter("socio", socio) :
                new ObjectParameter("socio", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spAportacionesPeriodo_Socio_Result>("spAportacionesPeriodo_Socio", periodoInicioParameter, periodoFinParameter, socioParameter);
        }
    
        /// <summary>
        /// The four parameters are sent with upper-case names. Only the affected-row count returns,
        /// so any statement rows the procedure produces are not visible through this wrapper.
        /// </summary>
        public virtual int spEstadoCuenta(string pERIODOINICIO, string pERIODOFIN, Nullable<int> tIPOPAGO, Nullable<int> sOCIO)
        {
            var pERIODOINICIOParameter = pERIODOINICIO != null ?
                new ObjectParameter("PERIODOINICIO", pERIODOINICIO) :
                new ObjectParameter("PERIODOINICIO", typeof(string));
    
            var pERIODOFINParameter = pERIODOFIN != null ?
                new ObjectParameter("PERIODOFIN", pERIODOFIN) :
                new ObjectParameter("PERIODOFIN", typeof(string));
    
            var tIPOPAGOParameter = tIPOPAGO.HasValue ?
                new ObjectParameter("TIPOPAGO", tIPOPAGO) :
                new ObjectParameter("TIPOPAGO", typeof(int));
    
            var sOCIOParameter = sOCIO.HasValue ?
                new ObjectParameter("SOCIO", sOCIO) :
                new ObjectParameter("SOCIO", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("spEstadoCuenta", pERIODOINICIOParameter, pERIODOFINParameter, tIPOPAGOParameter, sOCIOParameter);
        }
    
        /// <summary>
        /// Here tipo_pago is a string, unlike the int tipo_pago in spBorrar_Planilla, because each
        /// import declares its own parameter types.
        /// </summary>
        public virtual ObjectResult<spFormatEntrega_AyudaFuneral_Result> spFormatEntrega_AyudaFuneral(Nullable<int> socio, string tipo_pago)
        {
            var socioParameter = socio.HasValue ?
                new ObjectParameter("socio", socio) :
                new ObjectParameter("socio", typeof(int));
    
            var tipo_pagoParameter = tipo_pago != null ?
                new ObjectParameter("tipo_pago", tipo_pago) :
                new ObjectParameter("tipo_pago", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spFormatEntrega_AyudaFuneral_Result>("spFormatEntrega_AyudaFuneral", socioParameter, tipo_pagoParameter);
        }
    
        /// <summary>
        /// The rows stream as spGetCuotaPrestamo_Result and must be copied with ToList if they are
        /// enumerated more than once.
        /// </summary>
        public virtual ObjectResult<spGetCuotaPrestamo_Result> spGetCuotaPrestamo(Nullable<int> socio)
        {
            var socioParameter = socio.HasValue ?
                new ObjectParameter("socio", socio) :
                new ObjectParameter("socio", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spGetCuotaPrestamo_Result>("spGetCuotaPrestamo", socioParameter);
        }
    
        /// <summary>
        /// The parameters are named "Socio" and "Periodo" with capitals but "tipopago" in lower
        /// case, matching this import's declared names. The decimal comes back inside a sequence,
        /// which may be empty or hold a null first element.
        /// </summary>
        public virtual ObjectResult<Nullable<decimal>> spGetAplicacionAhorro(Nullable<int> socio, string periodo, Nullable<int> tipopago)
        {
            var socioParameter = socio.HasValue ?
                new ObjectParameter("Socio", socio) :
                new ObjectParameter("Socio", typeof(int));
    
            var periodoParameter = periodo != null ?
                new ObjectParameter("Periodo", periodo) :
                new ObjectParameter("Periodo", typeof(string));
    
            var tipopagoParameter = tipopago.HasValue ?
                new ObjectParameter("tipopago", tipopago) :
                new ObjectParameter("tipopago", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<decimal>>("spGetAplicacionAhorro", socioParameter, periodoParameter, tipopagoParameter);
        }
    }
}
