-- Stored functions of the loans, periods and savings area (stand-ins for the SQL Server procedures).
-- Each takes its parameters in the order, with the names and the types of src/Models/QuadeVanModel.ssdl,
-- and returns the columns of its src/Models/*_Result.cs class.
-- Periods: PERIODO (ID "NNYYYY", TIPO_PAGO) covers FECHA_DESDE..FECHA_HASTA; its text is NUMERO/YEAR ("NN/YYYY").
-- An instalment (PRESTAMO_DETALLE) carries no period until paid: it belongs to the period of its FECHA.

-- spGetPeriodo: the pay period of pay type "pago" whose dates contain "fecha" (compared as dates, whatever
-- its ESTADO; the callers check ESTADO themselves). opcion 1 → PERIODO.ID ("NNYYYY"); opcion 2 → "NN/YYYY".
-- NULL when no period contains the date.
CREATE OR REPLACE FUNCTION "spGetPeriodo"("fecha" timestamp, "pago" int4, "opcion" int4)
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT CASE "opcion" WHEN 1 THEN p."ID"
                         WHEN 2 THEN p."NUMERO" || '/' || p."YEAR" END
    FROM "PERIODO" p
    WHERE p."TIPO_PAGO" = "pago"
      AND "fecha"::date BETWEEN p."FECHA_DESDE"::date AND p."FECHA_HASTA"::date
    ORDER BY p."FECHA_DESDE" DESC
    LIMIT 1
$$;

-- spGetAntiguedadLetras: the member's seniority from FECHA_INGRESO to today, split the way it is said in
-- words: "años" whole years, "meses" remaining months, "dias" remaining days.
CREATE OR REPLACE FUNCTION "spGetAntiguedadLetras"("Socio" int4)
RETURNS TABLE("ID" int4, "NOMBRES" text, "FECHA_INGRESO" timestamp, "dias" float8, "meses" float8, "años" float8)
LANGUAGE sql STABLE AS $$
    SELECT s."ID", s."NOMBRES", s."FECHA_INGRESO",
           extract(day   FROM age(current_date, s."FECHA_INGRESO"::date))::float8,
           extract(month FROM age(current_date, s."FECHA_INGRESO"::date))::float8,
           extract(year  FROM age(current_date, s."FECHA_INGRESO"::date))::float8
    FROM "PERSONA" s
    WHERE s."ID" = "Socio"
$$;

-- spGetAplicacionAhorro: the extraordinary savings the member deposited in one period ("todo el ahorro
-- extraordinario realizado en un solo periodo", AhorroController.cs): the sum of the AHORRO_DETALLE deposits
-- (TRANSACCION 'E', EXTRAORDINARIO) of period "Periodo" and pay type "tipopago" (a row without a pay type
-- counts). NULL when there are none.
CREATE OR REPLACE FUNCTION "spGetAplicacionAhorro"("Socio" int4, "Periodo" text, "tipopago" int4)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT sum(d."MONTO")
    FROM "AHORRO" a
    JOIN "AHORRO_DETALLE" d ON d."AHORRO" = a."ID"
    WHERE a."SOCIO" = "Socio"
      AND d."PERIODO" = "Periodo"
      AND coalesce(d."TIPO_PAGO", "tipopago") = "tipopago"
      AND d."TRANSACCION" = 'E'
      AND d."EXTRAORDINARIO"
$$;

-- spGetCuotaPrestamo: the unpaid instalments of the member's active loans (ESTADO 6), each with the
-- PERIODO.ID its due date falls in for the loan's pay type, and that pay type.
CREATE OR REPLACE FUNCTION "spGetCuotaPrestamo"("socio" int4)
RETURNS TABLE("PRESTAMO" int4, "CUOTDA_ID" int4, "CUOTA" numeric, "PERIODO" text, "TIPO_PAGO" int4)
LANGUAGE sql STABLE AS $$
    SELECT p."ID", d."ID", d."CUOTA", "spGetPeriodo"(d."FECHA", p."TIPO_PAGO", 1), p."TIPO_PAGO"
    FROM "PRESTAMO" p
    JOIN "PRESTAMO_DETALLE" d ON d."PRESTAMO" = p."ID"
    WHERE p."SOCIO" = "socio" AND p."ESTADO" = 6 AND d."PAGADA" = 'N'
    ORDER BY p."ID", d."CANT_CUOTA"
$$;

-- spPrestamosActivos: the member's active loans (ESTADO 6) with their type, TOTAL, the balance still owed
-- (SALDO_PENDIENTE = the unpaid instalments' CUOTA), the next instalment's CUOTA, PLAZO, the paid and unpaid
-- instalment counts, the period ("NN/YYYY") of the last instalment and FECHA_FIN.
CREATE OR REPLACE FUNCTION "spPrestamosActivos"("socio" int4)
RETURNS TABLE("PRESTAMO" int4, "TIPO_PRESTAMO" text, "TOTAL" numeric, "SALDO_PENDIENTE" numeric, "CUOTA" numeric,
              "PLAZO" numeric, "CUOTAS_PAGADAS" int4, "CUOTAS_PENDIENTES" int4, "PPFIN" text, "FECHA_FIN" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT p."ID", t."DESCRIPCION", p."TOTAL",
           coalesce((SELECT sum(d."CUOTA") FROM "PRESTAMO_DETALLE" d WHERE d."PRESTAMO" = p."ID" AND d."PAGADA" = 'N'), 0),
           (SELECT d."CUOTA" FROM "PRESTAMO_DETALLE" d WHERE d."PRESTAMO" = p."ID" AND d."PAGADA" = 'N'
            ORDER BY d."CANT_CUOTA" LIMIT 1),
           p."PLAZO"::numeric,
           (SELECT count(*) FROM "PRESTAMO_DETALLE" d WHERE d."PRESTAMO" = p."ID" AND d."PAGADA" = 'S')::int4,
           (SELECT count(*) FROM "PRESTAMO_DETALLE" d WHERE d."PRESTAMO" = p."ID" AND d."PAGADA" = 'N')::int4,
           "spGetPeriodo"((SELECT max(d."FECHA") FROM "PRESTAMO_DETALLE" d WHERE d."PRESTAMO" = p."ID"), p."TIPO_PAGO", 2),
           p."FECHA_FIN"
    FROM "PRESTAMO" p
    JOIN "TIPO_PRESTAMO" t ON t."ID" = p."TIPO_PRESTAMO"
    WHERE p."SOCIO" = "socio" AND p."ESTADO" = 6
    ORDER BY p."ID"
$$;

-- spGetSaldosReestructurar: what is left of one loan, to restructure it: CONTADOR = PENDIENTES = unpaid
-- instalments, PAGADOS = paid ones, AMORTIZACION = PRINCIPAL = unpaid principal, INTERES = unpaid interest,
-- CUOTA = the next instalment, MONTO = the amount lent, PPINICIO / PPFIN = periods ("NN/YYYY") of the first
-- and last unpaid instalments. One row per existing loan, zeros when nothing is left.
CREATE OR REPLACE FUNCTION "spGetSaldosReestructurar"("prestamo" int4)
RETURNS TABLE("PRESTAMO" int4, "SOCIO" int4, "TIPO_PRESTAMO" int4, "CONTADOR" int4, "CUOTA" numeric,
              "AMORTIZACION" numeric, "INTERES" numeric, "PPINICIO" text, "PPFIN" text,
              "MONTO" numeric, "PAGADOS" int4, "PENDIENTES" int4, "PRINCIPAL" numeric)
LANGUAGE sql STABLE AS $$
    WITH pendientes AS (
        SELECT d.* FROM "PRESTAMO_DETALLE" d WHERE d."PRESTAMO" = "prestamo" AND d."PAGADA" = 'N'
    )
    SELECT p."ID", p."SOCIO", p."TIPO_PRESTAMO",
           (SELECT count(*) FROM pendientes)::int4,
           (SELECT "CUOTA" FROM pendientes ORDER BY "CANT_CUOTA" LIMIT 1),
           (SELECT coalesce(sum("AMORTIZACION"), 0) FROM pendientes),
           (SELECT coalesce(sum("INTERES"), 0) FROM pendientes),
           "spGetPeriodo"((SELECT min("FECHA") FROM pendientes), p."TIPO_PAGO", 2),
           "spGetPeriodo"((SELECT max("FECHA") FROM pendientes), p."TIPO_PAGO", 2),
           p."MONTO",
           (SELECT count(*) FROM "PRESTAMO_DETALLE" d WHERE d."PRESTAMO" = p."ID" AND d."PAGADA" = 'S')::int4,
           (SELECT count(*) FROM pendientes)::int4,
           (SELECT coalesce(sum("AMORTIZACION"), 0) FROM pendientes)
    FROM "PRESTAMO" p
    WHERE p."ID" = "prestamo"
$$;

-- spReestructuracion_saldo: every member's restructurable balance, one row per unpaid instalment of the
-- active loans (ESTADO 6) that already have a paid instalment (the loans SolicitudLogic.CantPrestamoRes
-- counts). INTERES_DISPENSADO = the interest waived on the instalment (APLICA_INTERES false),
-- CUOTA_REAL = CUOTA − INTERES_DISPENSADO, what is really owed.
CREATE OR REPLACE FUNCTION "spReestructuracion_saldo"()
RETURNS TABLE("ID" int4, "PRESTAMO" int4, "FECHA" timestamp, "SALDO_PRINCIPAL" numeric, "CUOTA" numeric,
              "CUOTA_REAL" numeric, "CANT_CUOTA" int4, "INTERES" numeric, "AMORTIZACION" numeric,
              "INTERES_DISPENSADO" numeric, "SOCIO" int4)
LANGUAGE sql STABLE AS $$
    SELECT d."ID", d."PRESTAMO", d."FECHA", d."SALDO_PRINCIPAL", d."CUOTA",
           d."CUOTA" - CASE WHEN d."APLICA_INTERES" THEN 0 ELSE d."INTERES" END,
           d."CANT_CUOTA", d."INTERES", d."AMORTIZACION",
           CASE WHEN d."APLICA_INTERES" THEN 0 ELSE d."INTERES" END,
           p."SOCIO"
    FROM "PRESTAMO" p
    JOIN "PRESTAMO_DETALLE" d ON d."PRESTAMO" = p."ID"
    WHERE p."ESTADO" = 6
      AND d."PAGADA" = 'N'
      AND EXISTS (SELECT 1 FROM "PRESTAMO_DETALLE" x WHERE x."PRESTAMO" = p."ID" AND x."PAGADA" = 'S')
    ORDER BY p."SOCIO", d."PRESTAMO", d."CANT_CUOTA"
$$;

-- spEstadoCuenta: writes the member's account statement for the periods PERIODOINICIO..PERIODOFIN (IDs) of
-- pay type TIPOPAGO as one ESTADO_CUENTA row under PERIODO = PERIODOFIN (nothing when it exists already):
-- member data, agency and pay-type names; PERIODOANT = the period before PERIODOINICIO; PERIODODESC, and
-- PERIODOACTUALIZADO / FECHAPAGOACTUALIZADO = "NN/YYYY" and FECHA_PAGO of PERIODOFIN; PERIODOINGRESO /
-- FECHAPAGOINGRESO = the same for the period of FECHA_INGRESO. Amounts, in the currency they are kept in:
-- APORTACION_CUOTA = contributions (córdobas) of the periods; ACUMULADO_APORTACION = all paid contributions;
-- AHORRO_CUOTA = PERSONA.CUOTA_AHORRO; AHORRO_APLICACION = savings deposits ('E') of the periods;
-- ACUMULADO_AHORRO = AHORRO.SALDO_ACTUAL; PRESTAMOS_NEW = MONTO of the loans of the periods;
-- ABONO_PRESTAMOS = CUOTA of the instalments paid in the periods; SALDO_PRESTAMOS = unpaid principal of the
-- active loans (ESTADO 6). APLICADO 'N', FECHA_CREACION now.
CREATE OR REPLACE FUNCTION "spEstadoCuenta"("PERIODOINICIO" text, "PERIODOFIN" text, "TIPOPAGO" int4, "SOCIO" int4)
RETURNS void LANGUAGE sql AS $$
    WITH ini AS (SELECT * FROM "PERIODO" WHERE "ID" = "spEstadoCuenta"."PERIODOINICIO" AND "TIPO_PAGO" = "spEstadoCuenta"."TIPOPAGO"),
         fin AS (SELECT * FROM "PERIODO" WHERE "ID" = "spEstadoCuenta"."PERIODOFIN" AND "TIPO_PAGO" = "spEstadoCuenta"."TIPOPAGO"),
         rango AS (SELECT p."ID" FROM "PERIODO" p, ini, fin
                   WHERE p."TIPO_PAGO" = "spEstadoCuenta"."TIPOPAGO"
                     AND p."FECHA_DESDE" >= ini."FECHA_DESDE" AND p."FECHA_HASTA" <= fin."FECHA_HASTA")
    INSERT INTO "ESTADO_CUENTA" (
        "SOCIO", "NO_EMPLEADO", "NOMBRES", "FECHA_INGRESO", "TELEFONO", "CELULAR", "SALARIO", "AGENCIA", "TIPO_PAGO",
        "PERIODO", "PERIODOANT", "PERIODODESC", "PERIODOACTUALIZADO", "FECHAPAGOACTUALIZADO",
        "PERIODOINGRESO", "FECHAPAGOINGRESO",
        "APORTACION_CUOTA", "ACUMULADO_APORTACION", "AHORRO_CUOTA", "AHORRO_APLICACION", "ACUMULADO_AHORRO",
        "PRESTAMOS_NEW", "ABONO_PRESTAMOS", "SALDO_PRESTAMOS", "FECHA_CREACION", "APLICADO")
    SELECT s."ID", s."NO_EMPLEADO", s."NOMBRES", s."FECHA_INGRESO", s."TELEFONO", s."CELULAR", s."SALARIO",
           ag."NOMBRE", tp."DESCRIPCION",
           fin."ID",
           (SELECT a."ID" FROM "PERIODO" a, ini WHERE a."TIPO_PAGO" = fin."TIPO_PAGO" AND a."FECHA_HASTA" < ini."FECHA_DESDE"
            ORDER BY a."FECHA_HASTA" DESC LIMIT 1),
           fin."DESCRIPCION", fin."NUMERO" || '/' || fin."YEAR", fin."FECHA_PAGO",
           ing."NUMERO" || '/' || ing."YEAR", ing."FECHA_PAGO",
           (SELECT coalesce(sum(d."MONTO"), 0) FROM "APORTACION" a JOIN "APORTACION_DETALLE" d ON d."APORTACION" = a."ID"
            WHERE a."SOCIO" = s."ID" AND d."PERIODO" IN (SELECT "ID" FROM rango)),
           (SELECT coalesce(sum(d."MONTO"), 0) FROM "APORTACION" a JOIN "APORTACION_DETALLE" d ON d."APORTACION" = a."ID"
            WHERE a."SOCIO" = s."ID" AND d."PAGADO" = 'S'),
           s."CUOTA_AHORRO",
           (SELECT coalesce(sum(d."MONTO"), 0) FROM "AHORRO" a JOIN "AHORRO_DETALLE" d ON d."AHORRO" = a."ID"
            WHERE a."SOCIO" = s."ID" AND d."TRANSACCION" = 'E' AND d."PERIODO" IN (SELECT "ID" FROM rango)),
           (SELECT coalesce(sum(a."SALDO_ACTUAL"), 0) FROM "AHORRO" a WHERE a."SOCIO" = s."ID"),
           (SELECT coalesce(sum(p."MONTO"), 0) FROM "PRESTAMO" p
            WHERE p."SOCIO" = s."ID" AND p."PERIODO" IN (SELECT "ID" FROM rango)),
           (SELECT coalesce(sum(d."CUOTA"), 0) FROM "PRESTAMO" p JOIN "PRESTAMO_DETALLE" d ON d."PRESTAMO" = p."ID"
            WHERE p."SOCIO" = s."ID" AND d."PAGADA" = 'S' AND d."PERIODO" IN (SELECT "ID" FROM rango)),
           (SELECT coalesce(sum(d."AMORTIZACION"), 0) FROM "PRESTAMO" p JOIN "PRESTAMO_DETALLE" d ON d."PRESTAMO" = p."ID"
            WHERE p."SOCIO" = s."ID" AND p."ESTADO" = 6 AND d."PAGADA" = 'N'),
           now(), 'N'
    FROM "PERSONA" s
    CROSS JOIN fin
    LEFT JOIN "AGENCIA" ag ON ag."ID" = s."AGENCIA"
    LEFT JOIN "TIPO_PAGO" tp ON tp."ID" = fin."TIPO_PAGO"
    LEFT JOIN "PERIODO" ing ON ing."TIPO_PAGO" = fin."TIPO_PAGO"
                           AND ing."ID" = "spGetPeriodo"(s."FECHA_INGRESO", fin."TIPO_PAGO", 1)
    WHERE s."ID" = "spEstadoCuenta"."SOCIO"
    ON CONFLICT ("PERIODO", "SOCIO") DO NOTHING
$$;

-- spGetListaEstadoCuenta: the account-statement batches generated so far, one row per period and pay type
-- (not one per member) from ESTADO_CUENTA, PERIODO / PERIODOANT as numbers ("022024" → 22024), latest first.
CREATE OR REPLACE FUNCTION "spGetListaEstadoCuenta"()
RETURNS TABLE("PERIODOACTUALIZADO" text, "FECHAPAGOACTUALIZADO" timestamp, "TIPO_PAGO" text, "PERIODO" int4,
              "PERIODOANT" int4, "PERIODODESC" text, "APLICADO" text)
LANGUAGE sql STABLE AS $$
    SELECT DISTINCT e."PERIODOACTUALIZADO", e."FECHAPAGOACTUALIZADO", e."TIPO_PAGO", e."PERIODO"::int4,
           e."PERIODOANT"::int4, e."PERIODODESC", e."APLICADO"
    FROM "ESTADO_CUENTA" e
    ORDER BY e."FECHAPAGOACTUALIZADO" DESC, e."TIPO_PAGO"
$$;
