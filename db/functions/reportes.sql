-- Stored functions of the reports (src/Reports) and the other function imports of QuadeVanEntities that no C# calls,
-- stand-ins for the SQL Server procedures. Each takes its parameters in the order, with the names and the types of
-- src/Models/QuadeVanModel.ssdl, and returns the columns of its src/Models/*_Result.cs class.
-- Currencies (TIPO_MONEDA): 1 dollar, 2 córdoba. The exchange rate of a day is TIPO_CAMBIO.VENTA, the payroll's.
-- A NULL date bound is open.

-- The exchange rate in force on a date: the last TIPO_CAMBIO on or before it.
CREATE OR REPLACE FUNCTION "fnTipoCambio"("fecha" timestamp)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT t."VENTA" FROM "TIPO_CAMBIO" t WHERE t."FECHA"::date <= "fecha"::date ORDER BY t."FECHA" DESC LIMIT 1
$$;

-- spPagosAfiliacion: the affiliation payments (CAJA transaction 11, not annulled) received from "desde" to "hasta"
-- (whole days), with the member, his agency and the receipt number.
CREATE OR REPLACE FUNCTION "spPagosAfiliacion"("desde" timestamp, "hasta" timestamp)
RETURNS TABLE("SOCIO" int4, "NO_EMPLEADO" text, "NOMBRES" text, "AGENCIA" text, "RECIBO" int4, "CORDOBA" numeric)
LANGUAGE sql STABLE AS $$
    SELECT c."SOCIO", s."NO_EMPLEADO", s."NOMBRES", a."NOMBRE",
           CASE WHEN c."ID" ~ '^[0-9]{1,9}$' THEN c."ID"::int4 ELSE 0 END, coalesce(c."CORDOBA", 0)
    FROM "CAJA" c
    LEFT JOIN "PERSONA" s ON s."ID" = c."SOCIO"
    LEFT JOIN "AGENCIA" a ON a."ID" = s."AGENCIA"
    WHERE c."TRANSACCION" = 11 AND c."ANULADA" IS DISTINCT FROM 'S'
      AND ("desde" IS NULL OR c."FECHA_TRANSACCION"::date >= "desde"::date)
      AND ("hasta" IS NULL OR c."FECHA_TRANSACCION"::date <= "hasta"::date)
    ORDER BY c."FECHA_TRANSACCION", c."ID"
$$;

-- spSaldoAgencias: the active loans (ESTADO 6) made (FECHA_CREACION) from FECHAINICIAL to FECHAFINAL, each with its
-- member, the member's agency (NOMBRE), the loan type (DESCRIPCION) and its unpaid principal.
CREATE OR REPLACE FUNCTION "spSaldoAgencias"("FECHAINICIAL" timestamp, "FECHAFINAL" timestamp)
RETURNS TABLE("FECHA_CREACION" timestamp, "SOCIO" int4, "NOMBRES" text, "NOMBRE" text, "DESCRIPCION" text, "SALDO_PRINCIPAL" numeric)
LANGUAGE sql STABLE AS $$
    SELECT p."FECHA_CREACION", p."SOCIO", s."NOMBRES", a."NOMBRE", t."DESCRIPCION",
           (SELECT coalesce(sum(d."AMORTIZACION"), 0) FROM "PRESTAMO_DETALLE" d WHERE d."PRESTAMO" = p."ID" AND d."PAGADA" = 'N')
    FROM "PRESTAMO" p
    JOIN "PERSONA" s ON s."ID" = p."SOCIO"
    LEFT JOIN "AGENCIA" a ON a."ID" = s."AGENCIA"
    JOIN "TIPO_PRESTAMO" t ON t."ID" = p."TIPO_PRESTAMO"
    WHERE p."ESTADO" = 6
      AND ("FECHAINICIAL" IS NULL OR p."FECHA_CREACION" >= "FECHAINICIAL")
      AND ("FECHAFINAL" IS NULL OR p."FECHA_CREACION" <= "FECHAFINAL")
    ORDER BY a."NOMBRE", s."NOMBRES", p."ID"
$$;

-- spSaldosAhorros: every member's savings balance at the end of FECHACORTE: deposits ('E') less withdrawals ('S')
-- of AHORRO_DETALLE up to that day (only the movements of type Transaccion when it is given), in dollars as savings
-- are kept (MONEDA 1) and in córdobas at the rate TC of the cut-off day. NUMERO numbers the rows.
CREATE OR REPLACE FUNCTION "spSaldosAhorros"("FECHACORTE" timestamp, "Transaccion" text)
RETURNS TABLE("NUMERO" int8, "NO_EMPLEADO" text, "SOCIO" int4, "NOMBRES" text, "AGENCIA" text, "SALDO_CORDOBA" numeric,
              "SALDO_DOLAR" numeric, "FECHA_CORTE" timestamp, "TC" numeric)
LANGUAGE sql STABLE AS $$
    WITH saldos AS (
        SELECT a."SOCIO",
               sum(CASE WHEN d."TRANSACCION" = 'S' THEN -d."MONTO" ELSE d."MONTO" END) AS dolar
        FROM "AHORRO" a
        JOIN "AHORRO_DETALLE" d ON d."AHORRO" = a."ID"
        WHERE d."FECHA_TRANSACCION"::date <= "FECHACORTE"::date
          AND ("Transaccion" IS NULL OR d."TRANSACCION" = "Transaccion")
        GROUP BY a."SOCIO")
    SELECT row_number() OVER (ORDER BY s."NOMBRES", s."ID"), s."NO_EMPLEADO", s."ID", s."NOMBRES", ag."NOMBRE",
           round(x.dolar * "fnTipoCambio"("FECHACORTE"), 2), round(x.dolar, 2), "FECHACORTE", "fnTipoCambio"("FECHACORTE")
    FROM saldos x
    JOIN "PERSONA" s ON s."ID" = x."SOCIO"
    LEFT JOIN "AGENCIA" ag ON ag."ID" = s."AGENCIA"
    ORDER BY s."NOMBRES", s."ID"
$$;

-- spSaldosAportaciones: every member's contributions (APORTACION_DETALLE, kept in córdobas) up to the end of
-- FECHACORTE by their transaction date, only those with PAGADO = PAGADO when it is given; in córdobas and in dollars
-- at the rate TC of the cut-off day.
CREATE OR REPLACE FUNCTION "spSaldosAportaciones"("FECHACORTE" timestamp, "PAGADO" text)
RETURNS TABLE("NUMERO" int8, "NO_EMPLEADO" text, "SOCIO" int4, "NOMBRES" text, "AGENCIA" text, "SALDO_CORDOBA" numeric,
              "SALDO_DOLAR" numeric, "FECHA_CORTE" timestamp, "TC" numeric)
LANGUAGE sql STABLE AS $$
    WITH saldos AS (
        SELECT a."SOCIO", sum(d."MONTO") AS cordoba
        FROM "APORTACION" a
        JOIN "APORTACION_DETALLE" d ON d."APORTACION" = a."ID"
        WHERE d."FECHA_TRANSACCION"::date <= "FECHACORTE"::date
          AND ("spSaldosAportaciones"."PAGADO" IS NULL OR d."PAGADO" = "spSaldosAportaciones"."PAGADO")
        GROUP BY a."SOCIO")
    SELECT row_number() OVER (ORDER BY s."NOMBRES", s."ID"), s."NO_EMPLEADO", s."ID", s."NOMBRES", ag."NOMBRE",
           round(x.cordoba, 2), round(x.cordoba / nullif("fnTipoCambio"("FECHACORTE"), 0), 2), "FECHACORTE", "fnTipoCambio"("FECHACORTE")
    FROM saldos x
    JOIN "PERSONA" s ON s."ID" = x."SOCIO"
    LEFT JOIN "AGENCIA" ag ON ag."ID" = s."AGENCIA"
    ORDER BY s."NOMBRES", s."ID"
$$;

-- spReporteAhorroDetalle: the movements of savings account "ahorro": of type "tipo" ('E'/'S') when given, from
-- FechaInicio to FechaFin (whole days), extraordinary ones only when TIPOAHORRO is 'E' and ordinary ones only when it
-- is 'O'. (Its EF import keeps only a count.)
CREATE OR REPLACE FUNCTION "spReporteAhorroDetalle"("ahorro" int4, "tipo" text, "FechaInicio" timestamp, "FechaFin" timestamp, "TIPOAHORRO" text)
RETURNS SETOF "AHORRO_DETALLE" LANGUAGE sql STABLE AS $$
    SELECT d.* FROM "AHORRO_DETALLE" d
    WHERE d."AHORRO" = "ahorro"
      AND ("tipo" IS NULL OR d."TRANSACCION" = "tipo")
      AND ("FechaInicio" IS NULL OR d."FECHA_TRANSACCION"::date >= "FechaInicio"::date)
      AND ("FechaFin" IS NULL OR d."FECHA_TRANSACCION"::date <= "FechaFin"::date)
      AND ("TIPOAHORRO" IS NULL OR d."EXTRAORDINARIO" = ("TIPOAHORRO" = 'E'))
    ORDER BY d."FECHA_TRANSACCION", d."ID"
$$;

-- spPlanilla_Consolidada_cordoba / _dolar: the payroll of period "periodo" (PERIODO.ID as a number, 022024 → 22024)
-- and pay type "pago" totalled per deduction. The lines are kept in dollars with the rate used (TIPO_CAMBIO):
-- the córdoba version multiplies each line by its rate. (Their EF imports keep only a count; the reports read the
-- rows with SqlQuery.)
CREATE OR REPLACE FUNCTION "fnPlanilla_Consolidada"("periodo" int4, "pago" int4, "cordobas" bool)
RETURNS TABLE("CONCEPTO" text, "MONTO" numeric) LANGUAGE sql STABLE AS $$
    SELECT x.concepto, round(sum(x.monto * CASE WHEN "cordobas" THEN d."TIPO_CAMBIO" ELSE 1 END), 2)
    FROM "PLANILLA_DETALLE" d
    CROSS JOIN LATERAL (VALUES (1, 'Ahorro', d."CUOTA_AHORRO"), (2, 'Aportación', d."APORTACION"),
                               (3, 'Préstamo regular', d."TOTAL_REGULAR"), (4, 'Préstamo escolar', d."TOTAL_ESCOLAR"),
                               (5, 'Caja rápida', d."TOTAL_CAJA"), (6, 'Ayuda funeral', d."AYUDA_FUNERAL"),
                               (7, 'Ayuda voluntaria', d."AYUDA_VOLUNTARIA")) AS x(orden, concepto, monto)
    WHERE d."PERIODO" = lpad("periodo"::text, 6, '0') AND d."TIPO_PAGO" = "pago"
    GROUP BY x.orden, x.concepto
    ORDER BY x.orden
$$;

CREATE OR REPLACE FUNCTION "spPlanilla_Consolidada_cordoba"("periodo" int4, "pago" int4)
RETURNS TABLE("CONCEPTO" text, "MONTO" numeric) LANGUAGE sql STABLE AS $$
    SELECT * FROM "fnPlanilla_Consolidada"("periodo", "pago", true)
$$;

CREATE OR REPLACE FUNCTION "spPlanilla_Consolidada_dolar"("periodo" int4, "pago" int4)
RETURNS TABLE("CONCEPTO" text, "MONTO" numeric) LANGUAGE sql STABLE AS $$
    SELECT * FROM "fnPlanilla_Consolidada"("periodo", "pago", false)
$$;

-- spReestructuracion: the loans that can be restructured, the ones spReestructuracion_saldo lists: active
-- (ESTADO 6) with a paid and an unpaid instalment. ID is the loan.
CREATE OR REPLACE FUNCTION "spReestructuracion"()
RETURNS TABLE("ID" int4, "SOCIO" int4) LANGUAGE sql STABLE AS $$
    SELECT DISTINCT s."PRESTAMO", s."SOCIO" FROM "spReestructuracion_saldo"() s ORDER BY s."SOCIO", s."PRESTAMO"
$$;

-- spPersonal: the cooperative's officers in one row, from the active (ACTIVO 'S') PERSONAL by CARGO: CARGO_n is the
-- name of the post, the column after it the officer's NOMBRE (NULL when the post is vacant). CONSEJO1-5 are the board,
-- COMITE1-5 the credit committee and OTRO1-4 the staff, in the same order.
CREATE OR REPLACE FUNCTION "spPersonal"()
RETURNS TABLE("ID" int4, "CARGO_1" text, "PRESIDENTE" text, "CARGO_2" text, "VICEPRESIDENTE" text, "CARGO_3" text,
              "TESORERO_CONSEJO" text, "CARGO_4" text, "SECRETARIO_CONSEJO" text, "CARGO_5" text, "VOCAL_CONSEJO" text,
              "CARGO_6" text, "COORDINADOR" text, "CARGO_7" text, "SECRETARIO_COMITE" text, "CARGO_8" text, "VOCAL1_COMITE" text,
              "CARGO_9" text, "VOCAL2_COMITE" text, "CARGO_10" text, "VOCAL3_COMITE" text, "CARGO_11" text, "SECRETARIA_OTRO" text,
              "CARGO_12" text, "ABOGADO" text, "CARGO_13" text, "CONTADOR" text, "CARGO_14" text, "AUXILIAR" text,
              "CONSEJO1" text, "CONSEJO2" text, "CONSEJO3" text, "CONSEJO4" text, "CONSEJO5" text,
              "COMITE1" text, "COMITE2" text, "COMITE3" text, "COMITE4" text, "COMITE5" text,
              "OTRO1" text, "OTRO2" text, "OTRO3" text, "OTRO4" text)
LANGUAGE sql STABLE AS $$
    WITH c(n, cargo) AS (VALUES (1, 'Presidente'), (2, 'Vicepresidente'), (3, 'Tesorero del consejo'), (4, 'Secretario del consejo'),
                                (5, 'Vocal del consejo'), (6, 'Coordinador del comité'), (7, 'Secretario del comité'), (8, 'Vocal 1 del comité'),
                                (9, 'Vocal 2 del comité'), (10, 'Vocal 3 del comité'), (11, 'Secretaria'), (12, 'Abogado'), (13, 'Contador'),
                                (14, 'Auxiliar')),
         x AS (SELECT c.n, c.cargo, (SELECT p."NOMBRE" FROM "PERSONAL" p WHERE p."ACTIVO" = 'S' AND lower(p."CARGO") = lower(c.cargo)
                                      ORDER BY p."ID" LIMIT 1) AS nombre FROM c),
         v AS (SELECT array_agg(cargo ORDER BY n) AS cargo, array_agg(nombre ORDER BY n) AS nombre FROM x)
    SELECT 1, cargo[1], nombre[1], cargo[2], nombre[2], cargo[3], nombre[3], cargo[4], nombre[4], cargo[5], nombre[5],
           cargo[6], nombre[6], cargo[7], nombre[7], cargo[8], nombre[8], cargo[9], nombre[9], cargo[10], nombre[10],
           cargo[11], nombre[11], cargo[12], nombre[12], cargo[13], nombre[13], cargo[14], nombre[14],
           nombre[1], nombre[2], nombre[3], nombre[4], nombre[5], nombre[6], nombre[7], nombre[8], nombre[9], nombre[10],
           nombre[11], nombre[12], nombre[13], nombre[14]
    FROM v
$$;

-- spFormatEntrega_AyudaFuneral: the funeral aid of member "socio" (AYUDA_FUNERAL; of pay type tipo_pago when given):
-- the member, the deceased and his relationship, the date, the amount raised for it (its AYUDA_FUNERAL_DET quotas)
-- and the treasurer who hands it over (CARGO his name, CARGODESC his post, from spPersonal).
CREATE OR REPLACE FUNCTION "spFormatEntrega_AyudaFuneral"("socio" int4, "tipo_pago" text)
RETURNS TABLE("NOMBRES" text, "SOCIO" int4, "NO_EMPLEADO" text, "CEDULA" text, "FECHA_OCURRENCIA" text, "NOMBRE_FALLECIDO" text,
              "PARENTESCO" text, "MONTO" numeric, "CARGO" text, "CARGODESC" text)
LANGUAGE sql STABLE AS $$
    SELECT s."NOMBRES", s."ID", s."NO_EMPLEADO", s."CEDULA", to_char(a."FECHA_OCURRENCIA", 'DD/MM/YYYY'), a."NOMBRE_FALLECIDO",
           pa."DESCRIPCION",
           (SELECT sum(d."MONTO") FROM "AYUDA_FUNERAL_DET" d
            WHERE d."PERIODO" = a."PERIODO" AND d."SOCIO_OCURRENCIA" = a."SOCIO" AND d."TIPO_PAGO" = a."TIPO_PAGO"),
           f."TESORERO_CONSEJO", f."CARGO_3"
    FROM "AYUDA_FUNERAL" a
    JOIN "PERSONA" s ON s."ID" = a."SOCIO"
    LEFT JOIN "PARENTESCO" pa ON pa."ID" = a."PARENTESCO"
    CROSS JOIN "spPersonal"() f
    WHERE a."SOCIO" = "socio" AND ("tipo_pago" IS NULL OR a."TIPO_PAGO"::text = "tipo_pago")
    ORDER BY a."FECHA_OCURRENCIA"
$$;

-- spListarTotalCalculoCadaSocioExcedente: what each member receives of the surplus of year ANIO (the "E" closing's
-- CIERRE_DETALLE): from savings, contributions and interest, and their sum.
CREATE OR REPLACE FUNCTION "spListarTotalCalculoCadaSocioExcedente"("ANIO" text)
RETURNS TABLE("SOCIO" int4, "RECIBIR_AHORROS" numeric, "RECIBIR_APORT" numeric, "RECIBIR_INTERES" numeric, "TOTAL_EXCEDENTE_RECIBIR" numeric)
LANGUAGE sql STABLE AS $$
    SELECT d."SOCIO", coalesce(d."RECIBIR_AHORROS", 0), coalesce(d."RECIBIR_APORT", 0), coalesce(d."RECIBIR_INTERES", 0),
           coalesce(d."RECIBIR_AHORROS", 0) + coalesce(d."RECIBIR_APORT", 0) + coalesce(d."RECIBIR_INTERES", 0)
    FROM "CIERRE_DETALLE" d
    WHERE d."ANO_FISCAL"::text = "ANIO" AND d."TIPO" = 'E'
    ORDER BY d."SOCIO"
$$;

-- spAportacionesPeriodo_Socio: the contribution instalments (APORTACION_DETALLE) of member "socio" (every member when
-- NULL) of the periods from period ID periodoInicio to period ID periodoFin (as a number, 022024 → 22024) by their
-- dates, each with its member and account; MONTO in córdobas, MONTO_D in dollars at the rate of its transaction day.
CREATE OR REPLACE FUNCTION "spAportacionesPeriodo_Socio"("periodoInicio" text, "periodoFin" int4, "socio" int4)
RETURNS TABLE("APORTACION" int4, "SOCIO" int4, "NO_EMPLEADO" text, "NOMBRES" text, "ESTADO" bool, "ANIO" int4, "TIPO_CAMBIO" numeric,
              "TIPO_DEDUCCION" text, "FECHA_CREACION" timestamp, "FECHA_USUARIO" text, "LINEA" int4, "CUOTA" int4,
              "FECHA_TRANSACCION" timestamp, "FECHA_PAGO" timestamp, "USUARIO_PAGO" text, "PAGADO" text, "PERIODO" text,
              "MONTO" numeric, "MONTO_D" numeric, "ANIO_DETALLE" int4, "ROC" int4, "periodoInicio" text, "periodoFin" text)
LANGUAGE sql STABLE AS $$
    SELECT a."ID", s."ID", s."NO_EMPLEADO", s."NOMBRES", s."FECHA_BAJA" IS NULL, d."ANIO", "fnTipoCambio"(d."FECHA_TRANSACCION"),
           t."DESCRIPCION", s."FECHA_CREACION", s."USUARIO_CREACION", d."ID", d."CUOTA",
           d."FECHA_TRANSACCION", d."FECHA_PAGO", d."USUARIO_PAGO", d."PAGADO", d."PERIODO",
           d."MONTO", round(d."MONTO" / nullif("fnTipoCambio"(d."FECHA_TRANSACCION"), 0), 2), d."ANIO",
           CASE WHEN d."ROC" ~ '^[0-9]{1,9}$' THEN d."ROC"::int4 END, "periodoInicio", lpad("periodoFin"::text, 6, '0')
    FROM "APORTACION" a
    JOIN "PERSONA" s ON s."ID" = a."SOCIO"
    JOIN "APORTACION_DETALLE" d ON d."APORTACION" = a."ID"
    LEFT JOIN "TIPO_DEDUCCION" t ON t."ID" = a."TIPO_DEDUCCION"
    JOIN "PERIODO" p ON p."ID" = d."PERIODO" AND p."TIPO_PAGO" = d."TIPO_PAGO"
    JOIN "PERIODO" i ON i."ID" = "periodoInicio" AND i."TIPO_PAGO" = d."TIPO_PAGO"
    JOIN "PERIODO" f ON f."ID" = lpad("periodoFin"::text, 6, '0') AND f."TIPO_PAGO" = d."TIPO_PAGO"
    WHERE ("socio" IS NULL OR a."SOCIO" = "socio")
      AND p."FECHA_DESDE" >= i."FECHA_DESDE" AND p."FECHA_HASTA" <= f."FECHA_HASTA"
    ORDER BY s."ID", d."FECHA_TRANSACCION", d."ID"
$$;

-- spAportacionesPeriodo: the same for every member.
CREATE OR REPLACE FUNCTION "spAportacionesPeriodo"("periodoInicio" text, "periodoFin" int4)
RETURNS TABLE("APORTACION" int4, "SOCIO" int4, "NO_EMPLEADO" text, "NOMBRES" text, "ESTADO" bool, "ANIO" int4, "TIPO_CAMBIO" numeric,
              "TIPO_DEDUCCION" text, "FECHA_CREACION" timestamp, "FECHA_USUARIO" text, "LINEA" int4, "CUOTA" int4,
              "FECHA_TRANSACCION" timestamp, "FECHA_PAGO" timestamp, "USUARIO_PAGO" text, "PAGADO" text, "PERIODO" text,
              "MONTO" numeric, "MONTO_D" numeric, "ANIO_DETALLE" int4, "ROC" int4, "periodoInicio" text, "periodoFin" text)
LANGUAGE sql STABLE AS $$
    SELECT * FROM "spAportacionesPeriodo_Socio"("periodoInicio", "periodoFin", NULL)
$$;

-- SP_LISTADO_APROBACION_PRESTAMO_SOLICITUD: the committee reviews (APROBACION) with their application, member,
-- guarantor, loan type, currency, destination and state. The votes of each committee member are kept by the voting
-- module, which is not here: those columns are NULL.
CREATE OR REPLACE FUNCTION "SP_LISTADO_APROBACION_PRESTAMO_SOLICITUD"()
RETURNS TABLE("ID_APROBACION" int4, "FECHA_REVISION" timestamp, "FECHA_APROBACION" timestamp, "MONTO_APROBADO" numeric, "OBSERVACION" text,
              "USUARIO_APRUEBA1" text, "APROBACION_USUARIO1" bool, "FECHA_APROBACION_USUARIO1" timestamp,
              "USUARIO_APRUEBA2" text, "APROBACION_USUARIO2" bool, "FECHA_APROBACION_USUARIO2" timestamp,
              "USUARIO_APRUEBA3" text, "APROBACION_USUARIO3" bool, "FECHA_APROBACION_USUARIO3" timestamp,
              "USUARIO_APRUEBA4" text, "APROBACION_USUARIO4" bool, "FECHA_APROBACION_USUARIO4" timestamp,
              "USUARIO_APRUEBA5" text, "APROBACION_USUARIO5" bool, "FECHA_APROBACION_USUARIO5" timestamp,
              "CANTIDAD_VOTO" int4, "CANTIDAD_APROBADO" int4, "CANTIDAD_RECHAZADO" int4, "ACTIVO_APROBACION" bool, "FUENTE" text,
              "ID_PRESTAMO_SOLICITUD" int4, "FECHA_SOLICITUD" timestamp, "MONTO_SOLICITUD" numeric, "PLAZO" numeric, "RAZON" text,
              "ESTADO_APROBACION" int4, "ESTADO_PRESTAMO_DESCRIPCION" text,
              "ID_SOCIO" int4, "SOCIO_CEDULA" text, "SOCIO_NO_EMPLEADO" text, "SOCIO_NOMBRES" text,
              "ID_FIADOR" int4, "FIADOR_CEDULA" text, "FIADOR_NO_EMPLEADO" text, "FIADOR_NOMBRES" text,
              "ID_TIPO_PRESTAMO" int4, "TIPO_PRESTAMO" text, "ID_TIPO_MONEDA" int4, "MONEDA" text,
              "ID_REFERENCIA" int4, "REFERENCIA_PRESTAMO" text)
LANGUAGE sql STABLE AS $$
    SELECT a."ID", a."FECHA_REVISION", NULL::timestamp, NULL::numeric, NULL::text,
           NULL::text, NULL::bool, NULL::timestamp, NULL::text, NULL::bool, NULL::timestamp, NULL::text, NULL::bool, NULL::timestamp,
           NULL::text, NULL::bool, NULL::timestamp, NULL::text, NULL::bool, NULL::timestamp,
           coalesce(a."CANTIDAD_VOTO", 0), coalesce(a."CANTIDAD_APROBADO", 0), coalesce(a."CANTIDAD_RECHAZADO", 0), coalesce(a."ACTIVO", false), a."FUENTE",
           ps."ID", ps."FECHA_SOLICITUD", ps."MONTO", ps."PLAZO", ps."RAZON", ps."ESTADO", e."DESCRIPCION",
           s."ID", s."CEDULA", s."NO_EMPLEADO", s."NOMBRES",
           coalesce(f."ID", 0), f."CEDULA", f."NO_EMPLEADO", f."NOMBRES",
           ps."TIPO_PRESTAMO", tp."DESCRIPCION", ps."MONEDA", m."DESCRIPCION", ps."REFERENCIA", r."DESCRIPCION"
    FROM "APROBACION" a
    JOIN "PRESTAMO_SOLICITUD" ps ON ps."ID" = a."ID_PRESTAMO_SOLICITUD"
    JOIN "PERSONA" s ON s."ID" = ps."SOCIO"
    LEFT JOIN "PERSONA" f ON f."ID" = ps."FIADOR"
    LEFT JOIN "ESTADO_PRESTAMO" e ON e."ID" = ps."ESTADO"
    LEFT JOIN "TIPO_PRESTAMO" tp ON tp."ID" = ps."TIPO_PRESTAMO"
    LEFT JOIN "TIPO_MONEDA" m ON m."ID" = ps."MONEDA"
    LEFT JOIN "REFERENCIA_PRESTAMO" r ON r."ID" = ps."REFERENCIA"
    ORDER BY a."ID"
$$;

-- spGetAyudaFuneralPend: the funeral-aid quotas member "socio" still owes (AYUDA_FUNERAL_DET not paid). NULL when none.
CREATE OR REPLACE FUNCTION "spGetAyudaFuneralPend"("socio" int4)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT sum(d."MONTO") FROM "AYUDA_FUNERAL_DET" d WHERE d."SOCIO" = "socio" AND d."PAGADO" IS DISTINCT FROM 'S'
$$;

-- spGetPrestamos_Socio: the loans of member "socio" made in period "periodo" (PERIODO.ID as a number). (Its EF import
-- keeps only a count.)
CREATE OR REPLACE FUNCTION "spGetPrestamos_Socio"("socio" int4, "periodo" int4)
RETURNS SETOF "PRESTAMO" LANGUAGE sql STABLE AS $$
    SELECT p.* FROM "PRESTAMO" p WHERE p."SOCIO" = "socio" AND p."PERIODO" = lpad("periodo"::text, 6, '0') ORDER BY p."ID"
$$;

-- spLiquidar: writes the settlement (LIQUIDACION, numbered after the last one) of member "socio" leaving on "fecha":
-- his paid contributions (córdobas), his savings balance, the unpaid principal and interest of his active loans per
-- type (1 regular, 2 escolar, 3 caja rápida), his unpaid funeral-aid quotas, the rate of the day, and SALDO_PENDIENTE =
-- what he owes less what he has (negative: what he is paid), all in córdobas (savings and loans times the rate).
-- APLICADO and ANULADO 'N'. Nothing when the member does not exist.
CREATE OR REPLACE FUNCTION "spLiquidar"("socio" int4, "usuario" text, "fecha" timestamp)
RETURNS void LANGUAGE sql AS $$
    WITH s AS (SELECT * FROM "PERSONA" WHERE "ID" = "spLiquidar"."socio"),
         tc AS (SELECT coalesce("fnTipoCambio"("fecha"), 1) AS v),
         pr AS (SELECT p."TIPO_PRESTAMO" AS tipo, sum(d."AMORTIZACION") AS principal, sum(d."INTERES") AS interes
                FROM "PRESTAMO" p JOIN "PRESTAMO_DETALLE" d ON d."PRESTAMO" = p."ID"
                WHERE p."SOCIO" = "spLiquidar"."socio" AND p."ESTADO" = 6 AND d."PAGADA" = 'N' GROUP BY p."TIPO_PRESTAMO"),
         v AS (SELECT
                 (SELECT coalesce(sum(d."MONTO"), 0) FROM "APORTACION" a JOIN "APORTACION_DETALLE" d ON d."APORTACION" = a."ID"
                  WHERE a."SOCIO" = "spLiquidar"."socio" AND d."PAGADO" = 'S') AS aport,
                 (SELECT coalesce(sum("SALDO_ACTUAL"), 0) FROM "AHORRO" WHERE "SOCIO" = "spLiquidar"."socio") * tc.v AS ahorro,
                 coalesce((SELECT principal FROM pr WHERE tipo = 1), 0) * tc.v AS pr1, coalesce((SELECT interes FROM pr WHERE tipo = 1), 0) * tc.v AS in1,
                 coalesce((SELECT principal FROM pr WHERE tipo = 2), 0) * tc.v AS pr2, coalesce((SELECT interes FROM pr WHERE tipo = 2), 0) * tc.v AS in2,
                 coalesce((SELECT principal FROM pr WHERE tipo = 3), 0) * tc.v AS pr3, coalesce((SELECT interes FROM pr WHERE tipo = 3), 0) * tc.v AS in3,
                 coalesce("spGetAyudaFuneralPend"("spLiquidar"."socio"), 0) AS funeral, tc.v AS tc
               FROM tc)
    INSERT INTO "LIQUIDACION" ("LIQUIDACION1", "SOCIO", "NOMBRE", "AGENCIA", "NO_EMPLEADO", "FECHA_INGRESO", "FECHA_SALIDA",
        "APORTACIONES", "AHORRO", "PRINCIPAL_REGULAR", "INTERES_REGULAR", "PRINCIPAL_ESCOLAR", "INTERES_ESCOLAR",
        "PRINCIPAL_RAPIDOS", "INTERES_RAPIDOS", "DOCUMENTO_LEGAL", "AYUDA_FUNERAL", "TIPO_CAMBIO", "NOTA_CREDITO",
        "SALDO_PENDIENTE", "FECHA_ULTIMOPP", "FECHA_CREACION", "USUARIO_CREACION", "APLICADO", "ANULADO", "TIPO_PAGO")
    SELECT (SELECT coalesce(max("LIQUIDACION1"), 0) + 1 FROM "LIQUIDACION"), s."ID", s."NOMBRES", ag."NOMBRE", s."NO_EMPLEADO",
           s."FECHA_INGRESO", "fecha", v.aport, v.ahorro, v.pr1, v.in1, v.pr2, v.in2, v.pr3, v.in3, 0, v.funeral, v.tc, 0,
           v.pr1 + v.in1 + v.pr2 + v.in2 + v.pr3 + v.in3 + v.funeral - v.aport - v.ahorro, "fecha", now(), "usuario", 'N', 'N', s."TIPO_PAGO"
    FROM s CROSS JOIN v LEFT JOIN "AGENCIA" ag ON ag."ID" = s."AGENCIA"
$$;

-- spSaldo_Liquidar: the pending balance (SALDO_PENDIENTE) of settlement "liquidacion"; NULL when there is none.
CREATE OR REPLACE FUNCTION "spSaldo_Liquidar"("liquidacion" int4)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT l."SALDO_PENDIENTE" FROM "LIQUIDACION" l WHERE l."LIQUIDACION1" = "liquidacion"
$$;
