-- Stored functions of the payroll area (stand-ins for the SQL Server procedures called by
-- PlanillaController Generar and Aplicar). Each takes its parameters in the order and with the names of
-- src/Models/QuadeVanModel.ssdl; result columns are named like the properties of the *_Result1 classes
-- (spObtener_*) and of spAplicacionPlanilla_Result.
-- Amounts: savings and loans are in dollars; contributions (APORTACION_DETALLE.MONTO) and funeral and
-- voluntary aid (AYUDA_*_DET.MONTO) are in córdobas (Generar divides them by the rate).
-- Generar filters every deduction result in memory by SOCIO and takes the first row, so the deduction
-- functions return at most one row per member (and per period for the loan ones).

-- spBorrar_Planilla: deletes the unapplied payroll (APLICADO not 'S') of period "periodo" and pay type
-- "tipo_pago", its lines first. An applied payroll is left alone. Generar then builds it again.
CREATE OR REPLACE FUNCTION "spBorrar_Planilla"("periodo" text, "tipo_pago" int4)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM "PLANILLA_DETALLE" d
    USING "PLANILLA" p
    WHERE p."PERIODO" = "periodo" AND p."TIPO_PAGO" = "tipo_pago"
      AND p."APLICADO" IS DISTINCT FROM 'S'
      AND d."PERIODO" = p."PERIODO" AND d."TIPO_PAGO" = p."TIPO_PAGO";

    DELETE FROM "PLANILLA" p
    WHERE p."PERIODO" = "periodo" AND p."TIPO_PAGO" = "tipo_pago"
      AND p."APLICADO" IS DISTINCT FROM 'S';
$$;

-- spObtener_Deducciones_Aportacion: the unpaid contribution instalments (APORTACION_DETALLE, PAGADO 'N')
-- due in period "periodo", one row per member: MONTO = their sum in córdobas; LINEA, CUOTA (instalment
-- number), FECHA_TRANSACCION and ANIO are those of the member's first such instalment.
CREATE OR REPLACE FUNCTION "spObtener_Deducciones_Aportacion"("periodo" text)
RETURNS TABLE ("APORTACION" int4, "SOCIO" int4, "LINEA" int4, "FECHA_TRANSACCION" timestamp, "CUOTA" int4,
               "MONTO" numeric, "PERIODO" text, "TIPO_DEDUCCION" int4, "ANIO" int4, "PAGADO" text)
LANGUAGE sql STABLE AS $$
    SELECT a."ID", a."SOCIO",
           min(d."ID"), min(d."FECHA_TRANSACCION"), min(d."CUOTA"),
           sum(d."MONTO"), d."PERIODO", a."TIPO_DEDUCCION", min(d."ANIO"), d."PAGADO"
    FROM "APORTACION_DETALLE" d
    JOIN "APORTACION" a ON a."ID" = d."APORTACION"
    WHERE d."PERIODO" = "periodo" AND d."PAGADO" = 'N'
    GROUP BY a."ID", a."SOCIO", a."TIPO_DEDUCCION", d."PERIODO", d."PAGADO"
    ORDER BY a."SOCIO"
$$;

-- fnPlanilla_Cuotas (helper, not a procedure of the model): the unpaid instalments (PAGADA 'N') of the
-- active loans (ESTADO 6) of type "tipo_prestamo" paid by pay type "pago", each with the ID of the period
-- of that pay type whose dates contain the instalment's due date (instalments outside every period are
-- left out). Shared by the three loan deduction functions and spAplicacionPlanilla, so that what
-- Aplicar posts is what Generar deducted.
CREATE OR REPLACE FUNCTION "fnPlanilla_Cuotas"("pago" int4, "tipo_prestamo" int4)
RETURNS TABLE ("SOCIO" int4, "PRESTAMO" int4, "CUOTA_ID" int4, "PERIODOS" text, "ANIO" int4,
               "CANT_CUOTA" int4, "CUOTA" numeric, "INTERES" numeric, "AMORTIZACION" numeric,
               "SALDO_PRINCIPAL" numeric)
LANGUAGE sql STABLE AS $$
    SELECT p."SOCIO", p."ID", pd."ID", pe."ID", pe."YEAR"::int4,
           pd."CANT_CUOTA", pd."CUOTA", pd."INTERES", pd."AMORTIZACION", pd."SALDO_PRINCIPAL"
    FROM "PRESTAMO" p
    JOIN "PRESTAMO_DETALLE" pd ON pd."PRESTAMO" = p."ID"
    JOIN "PERIODO" pe ON pe."TIPO_PAGO" = p."TIPO_PAGO"
                     AND pd."FECHA"::date BETWEEN pe."FECHA_DESDE"::date AND pe."FECHA_HASTA"::date
    WHERE p."TIPO_PAGO" = "pago" AND p."TIPO_PRESTAMO" = "tipo_prestamo"
      AND p."ESTADO" = 6 AND pd."PAGADA" = 'N'
$$;

-- spObtener_Deducciones_PtaRegular: per member and period (PERIODOS = PERIODO.ID) of pay type "pago", the
-- sum of the instalment (CUOTA), interest and principal (AMORTIZACION) of unpaid instalments of active
-- regular loans (TIPO_PRESTAMO 1) due in that period, in dollars. Generar picks the period it builds.
CREATE OR REPLACE FUNCTION "spObtener_Deducciones_PtaRegular"("pago" int4)
RETURNS TABLE ("SOCIO" int4, "PERIODOS" text, "CUOTA" numeric, "INTERES" numeric, "AMORTIZACION" numeric)
LANGUAGE sql STABLE AS $$
    SELECT c."SOCIO", c."PERIODOS", sum(c."CUOTA"), sum(c."INTERES"), sum(c."AMORTIZACION")
    FROM "fnPlanilla_Cuotas"("pago", 1) c
    GROUP BY c."SOCIO", c."PERIODOS"
    ORDER BY c."SOCIO", c."PERIODOS"
$$;

-- spObtener_Deducciones_PtaEscolar: the same for school loans (TIPO_PRESTAMO 2).
CREATE OR REPLACE FUNCTION "spObtener_Deducciones_PtaEscolar"("pago" int4)
RETURNS TABLE ("SOCIO" int4, "PERIODOS" text, "CUOTA" numeric, "INTERES" numeric, "AMORTIZACION" numeric)
LANGUAGE sql STABLE AS $$
    SELECT c."SOCIO", c."PERIODOS", sum(c."CUOTA"), sum(c."INTERES"), sum(c."AMORTIZACION")
    FROM "fnPlanilla_Cuotas"("pago", 2) c
    GROUP BY c."SOCIO", c."PERIODOS"
    ORDER BY c."SOCIO", c."PERIODOS"
$$;

-- spObtener_Deducciones_PtaCaja: the same for quick-cash loans (caja rápida, TIPO_PRESTAMO 3).
CREATE OR REPLACE FUNCTION "spObtener_Deducciones_PtaCaja"("pago" int4)
RETURNS TABLE ("SOCIO" int4, "PERIODOS" text, "CUOTA" numeric, "INTERES" numeric, "AMORTIZACION" numeric)
LANGUAGE sql STABLE AS $$
    SELECT c."SOCIO", c."PERIODOS", sum(c."CUOTA"), sum(c."INTERES"), sum(c."AMORTIZACION")
    FROM "fnPlanilla_Cuotas"("pago", 3) c
    GROUP BY c."SOCIO", c."PERIODOS"
    ORDER BY c."SOCIO", c."PERIODOS"
$$;

-- spObtener_Deducciones_Funeral: per member, the unpaid funeral-aid quotas (AYUDA_FUNERAL_DET, PAGADO 'N')
-- charged in period "periodo" (one per death registered that period), summed, in córdobas.
CREATE OR REPLACE FUNCTION "spObtener_Deducciones_Funeral"("periodo" text)
RETURNS TABLE ("PERIODO" text, "SOCIO" int4, "MONTO" numeric)
LANGUAGE sql STABLE AS $$
    SELECT f."PERIODO", f."SOCIO", sum(f."MONTO")
    FROM "AYUDA_FUNERAL_DET" f
    WHERE f."PERIODO" = "periodo" AND f."PAGADO" = 'N'
    GROUP BY f."PERIODO", f."SOCIO"
    ORDER BY f."SOCIO"
$$;

-- spObtener_Deducciones_Voluntaria: per member, the unpaid voluntary-aid quotas (AYUDA_VOLUNTARIA_DET,
-- PAGADO 'N') of period "periodo", summed, in córdobas.
CREATE OR REPLACE FUNCTION "spObtener_Deducciones_Voluntaria"("periodo" text)
RETURNS TABLE ("PERIODO" text, "SOCIO" int4, "MONTO" numeric)
LANGUAGE sql STABLE AS $$
    SELECT v."PERIODO", v."SOCIO", sum(v."MONTO")
    FROM "AYUDA_VOLUNTARIA_DET" v
    WHERE v."PERIODO" = "periodo" AND v."PAGADO" = 'N'
    GROUP BY v."PERIODO", v."SOCIO"
    ORDER BY v."SOCIO"
$$;

-- spAplicacionPlanilla: the postings of the unapplied payroll of period "periodo" and pay type "tipopago",
-- one row per record to mark paid, for the members whose payroll line deducts that item (amount > 0):
--   AHORRO      the savings quota of the line (dollars); LINEA = payroll line, APLICACION = savings account;
--   APORTACION  each unpaid contribution instalment of the period (córdobas, as stored);
--               LINEA = APORTACION_DETALLE.ID, APLICACION = APORTACION.ID, CANT_CUOTA = instalment no.;
--   REGULAR / ESCOLAR / RAPIDA  each unpaid instalment of the period of an active loan of type 1 / 2 / 3
--               (dollars); LINEA = PRESTAMO_DETALLE.ID, APLICACION = PRESTAMO.ID, with its number,
--               interest and principal balance;
--   FUNERAL     each unpaid funeral-aid quota of the period (córdobas, as stored);
--               LINEA = AYUDA_FUNERAL_DET.LINEA, APLICACION = SOCIO_OCURRENCIA (the bereaved member).
-- The córdoba items are taken from the records themselves, not converted back from the payroll's dollar
-- figures, so "tc" is not needed. Voluntary aid is not posted by Aplicar and gets no rows.
CREATE OR REPLACE FUNCTION "spAplicacionPlanilla"("periodo" text, "tc" numeric, "tipopago" int4)
RETURNS TABLE ("TIPO" text, "SOCIO" int4, "LINEA" int4, "APLICACION" int4, "CANT_CUOTA" int4,
               "CUOTA" numeric, "INTERES" numeric, "SALDO_PRINCIPAL" numeric, "ANIO" int4)
LANGUAGE sql STABLE AS $$
    WITH linea AS (
        SELECT d.*, pe."YEAR"::int4 AS anio
        FROM "PLANILLA" p
        JOIN "PLANILLA_DETALLE" d ON d."PERIODO" = p."PERIODO" AND d."TIPO_PAGO" = p."TIPO_PAGO"
        JOIN "PERIODO" pe ON pe."ID" = p."PERIODO" AND pe."TIPO_PAGO" = p."TIPO_PAGO"
        WHERE p."PERIODO" = "periodo" AND p."TIPO_PAGO" = "tipopago" AND p."APLICADO" = 'N'
    )
    SELECT 'AHORRO', l."SOCIO", l."LINEA",
           coalesce((SELECT min(ah."ID") FROM "AHORRO" ah WHERE ah."SOCIO" = l."SOCIO"), 0),
           0, l."CUOTA_AHORRO", 0::numeric, 0::numeric, l.anio
    FROM linea l
    WHERE l."CUOTA_AHORRO" > 0

    UNION ALL
    SELECT 'APORTACION', l."SOCIO", ad."ID", ad."APORTACION", ad."CUOTA", ad."MONTO", 0, 0, ad."ANIO"
    FROM linea l
    JOIN "APORTACION" a ON a."SOCIO" = l."SOCIO"
    JOIN "APORTACION_DETALLE" ad ON ad."APORTACION" = a."ID"
    WHERE l."APORTACION" > 0 AND ad."PERIODO" = "periodo" AND ad."PAGADO" = 'N'

    UNION ALL
    SELECT t.tipo, l."SOCIO", c."CUOTA_ID", c."PRESTAMO", c."CANT_CUOTA", c."CUOTA", c."INTERES",
           c."SALDO_PRINCIPAL", c."ANIO"
    FROM linea l
    JOIN (VALUES (1, 'REGULAR'), (2, 'ESCOLAR'), (3, 'RAPIDA')) AS t(tipo_prestamo, tipo)
      ON (t.tipo_prestamo = 1 AND l."TOTAL_REGULAR" > 0)
      OR (t.tipo_prestamo = 2 AND l."TOTAL_ESCOLAR" > 0)
      OR (t.tipo_prestamo = 3 AND l."TOTAL_CAJA" > 0)
    JOIN LATERAL "fnPlanilla_Cuotas"("tipopago", t.tipo_prestamo) c
      ON c."SOCIO" = l."SOCIO" AND c."PERIODOS" = "periodo"

    UNION ALL
    SELECT 'FUNERAL', l."SOCIO", f."LINEA", f."SOCIO_OCURRENCIA", 0, f."MONTO", 0, 0, l.anio
    FROM linea l
    JOIN "AYUDA_FUNERAL_DET" f ON f."SOCIO" = l."SOCIO"
    WHERE l."AYUDA_FUNERAL" > 0 AND f."PERIODO" = "periodo" AND f."PAGADO" = 'N'

    ORDER BY 2, 1, 3
$$;
