-- Stored functions of the annual closing (CierreController: bono educativo "B" and excedente "E"),
-- stand-ins for the SQL Server procedures. Each takes its parameters in the order and with the names of
-- src/Models/QuadeVanModel.ssdl. A member counts for a fiscal year when he had joined by its last day and
-- had not left by then (PERSONA.FECHA_BAJA NULL or after 31 December).

-- DIAS_ACTIVOS: one row per member of fiscal year FISCAL with DIAS_ACTIVO = his days of membership in
-- that year, from his join date (or 1 January) to 31 December, both included. Capped at 365: the caller
-- divides by a fixed 365 and treats 365 as a whole year, so a whole leap year must not give more than 100%.
-- Ordered by join date, then member: the whole-year members (joined by 1 January) come first.
CREATE OR REPLACE FUNCTION "DIAS_ACTIVOS"("FISCAL" int4)
RETURNS TABLE("DIAS_ACTIVO" int4, "SOCIO" int4) LANGUAGE sql STABLE AS $$
    SELECT LEAST(make_date("FISCAL", 12, 31) - GREATEST(p."FECHA_INGRESO"::date, make_date("FISCAL", 1, 1)) + 1, 365)::int4,
           p."ID"
    FROM "PERSONA" p
    WHERE p."FECHA_INGRESO"::date <= make_date("FISCAL", 12, 31)
      AND (p."FECHA_BAJA" IS NULL OR p."FECHA_BAJA"::date > make_date("FISCAL", 12, 31))
    ORDER BY p."FECHA_INGRESO", p."ID"
$$;

-- spBorrar_Cierre: deletes the unapplied draft closing of year "anio" and type "tipo" ("B" bono educativo,
-- "E" excedente): its CIERRE_DETALLE lines, then its CIERRE header. An applied closing (APLICADO "S") is
-- left alone. Returns the number of rows deleted (lines plus header).
CREATE OR REPLACE FUNCTION "spBorrar_Cierre"("anio" int4, "tipo" text)
RETURNS int4 LANGUAGE plpgsql AS $$
DECLARE
    lineas int4;
    cabeceras int4;
BEGIN
    DELETE FROM "CIERRE_DETALLE" d
    USING "CIERRE" c
    WHERE d."ANO_FISCAL" = c."ANO_FISCAL" AND d."TIPO" = c."TIPO"
      AND c."ANO_FISCAL" = "anio" AND c."TIPO" = "tipo" AND c."APLICADO" IS DISTINCT FROM 'S';
    GET DIAGNOSTICS lineas = ROW_COUNT;

    DELETE FROM "CIERRE" c
    WHERE c."ANO_FISCAL" = "anio" AND c."TIPO" = "tipo" AND c."APLICADO" IS DISTINCT FROM 'S';
    GET DIAGNOSTICS cabeceras = ROW_COUNT;

    RETURN lineas + cabeceras;
END
$$;

-- spListarTotalSocioCalculoExcedente: per member of fiscal year ANIO (text, e.g. '2024'), the three bases on
-- which GenerarExcedenteSocio shares out that year's surplus, all in dollars:
--   AHORRO     savings deposited in the year (AHORRO_DETALLE, TRANSACCION 'E', FECHA_TRANSACCION in the year;
--              savings are kept in dollars);
--   APORTACION the year's contribution instalments that are paid (APORTACION_DETALLE.ANIO = year, PAGADO 'S'),
--              each in córdobas divided by the selling rate (TIPO_CAMBIO.VENTA) of its payment day, or of the
--              nearest day on record; rounded to cents per member;
--   INTERES    loan interest paid in the year (PRESTAMO_DETALLE, PAGADA 'S', FECHA_PAGO in the year), except
--              on instalments whose interest was waived (APLICA_INTERES false).
-- Only members with some base above zero; a missing base is 0. Ordered by member.
CREATE OR REPLACE FUNCTION "spListarTotalSocioCalculoExcedente"("ANIO" text)
RETURNS TABLE("SOCIO" int4, "NO_EMPLEADO" text, "NOMBRES" text, "AHORRO" numeric, "APORTACION" numeric, "INTERES" numeric)
LANGUAGE sql STABLE AS $$
    WITH ejercicio AS (
        SELECT "ANIO"::int4 AS anio,
               make_date("ANIO"::int4, 1, 1) AS desde,
               make_date("ANIO"::int4 + 1, 1, 1) AS hasta
    ),
    ahorros AS (
        SELECT a."SOCIO" AS socio, sum(d."MONTO") AS monto
        FROM ejercicio e, "AHORRO" a
        JOIN "AHORRO_DETALLE" d ON d."AHORRO" = a."ID"
        WHERE d."TRANSACCION" = 'E'
          AND d."FECHA_TRANSACCION" >= e.desde AND d."FECHA_TRANSACCION" < e.hasta
        GROUP BY a."SOCIO"
    ),
    aportaciones AS (
        SELECT ap."SOCIO" AS socio,
               round(sum(d."MONTO" / (SELECT t."VENTA" FROM "TIPO_CAMBIO" t
                                      ORDER BY abs(t."FECHA"::date - d."FECHA_PAGO"::date), t."FECHA" DESC
                                      LIMIT 1)), 2) AS monto
        FROM ejercicio e, "APORTACION" ap
        JOIN "APORTACION_DETALLE" d ON d."APORTACION" = ap."ID"
        WHERE d."ANIO" = e.anio AND d."PAGADO" = 'S'
        GROUP BY ap."SOCIO"
    ),
    intereses AS (
        SELECT pr."SOCIO" AS socio, sum(d."INTERES") AS monto
        FROM ejercicio e, "PRESTAMO" pr
        JOIN "PRESTAMO_DETALLE" d ON d."PRESTAMO" = pr."ID"
        WHERE d."PAGADA" = 'S' AND d."APLICA_INTERES"
          AND d."FECHA_PAGO" >= e.desde AND d."FECHA_PAGO" < e.hasta
        GROUP BY pr."SOCIO"
    )
    SELECT p."ID", p."NO_EMPLEADO", p."NOMBRES",
           COALESCE(ah.monto, 0), COALESCE(au.monto, 0), COALESCE(it.monto, 0)
    FROM ejercicio e, "PERSONA" p
    LEFT JOIN ahorros ah ON ah.socio = p."ID"
    LEFT JOIN aportaciones au ON au.socio = p."ID"
    LEFT JOIN intereses it ON it.socio = p."ID"
    WHERE p."FECHA_INGRESO" < e.hasta
      AND (p."FECHA_BAJA" IS NULL OR p."FECHA_BAJA" >= e.hasta)
      AND COALESCE(ah.monto, 0) + COALESCE(au.monto, 0) + COALESCE(it.monto, 0) > 0
    ORDER BY p."ID"
$$;

-- spListarTotalCalculoExcedente: one row with the cooperative-wide totals of the three surplus bases of
-- fiscal year ANIO, i.e. the sums of spListarTotalSocioCalculoExcedente's columns, so that the members'
-- shares add up to the whole surplus. No row when no member has any base that year (nothing to distribute).
CREATE OR REPLACE FUNCTION "spListarTotalCalculoExcedente"("ANIO" text)
RETURNS TABLE("AHORRO" numeric, "APORTACION" numeric, "INTERES" numeric) LANGUAGE sql STABLE AS $$
    SELECT sum(s."AHORRO"), sum(s."APORTACION"), sum(s."INTERES")
    FROM "spListarTotalSocioCalculoExcedente"("ANIO") s
    HAVING count(*) > 0
$$;
