-- STAND-IN for the accounting database of another program (Softland ERP, company VALVONIX), which
-- SOFTLAND_VALVONIXEntities reads and posts to. The real database belongs to that program; this script
-- only gives QuadeVan the tables its model maps (ASIENTO_DE_DIARIO, DIARIO, TIPO_CAMBIO_HIST, from
-- src/Models/SoftlandModel.*), the package table the posting procedures need (PAQUETE, not in the
-- model) and the three procedures as PostgreSQL functions with the wrappers' names and parameters.

SET client_min_messages = warning;

CREATE TABLE "ASIENTO_DE_DIARIO" (
    "ASIENTO" text NOT NULL,
    "PAQUETE" text,
    "TIPO_ASIENTO" text,
    "FECHA" timestamp NOT NULL,
    "CONTABILIDAD" text,
    "ORIGEN" text,
    "TOTAL_DEBITO_LOC" numeric(18,4),
    "TOTAL_CREDITO_LOC" numeric(18,4),
    "TOTAL_DEBITO_DOL" numeric(18,4),
    "TOTAL_CREDITO_DOL" numeric(18,4),
    "NOTAS" text,
    CONSTRAINT "PK_ASIENTO_DE_DIARIO" PRIMARY KEY ("ASIENTO")
);

CREATE TABLE "DIARIO" (
    "ASIENTO" text NOT NULL,
    "CONSECUTIVO" int4 NOT NULL,
    "CUENTA_CONTABLE" text,
    "CENTRO_COSTO" text,
    "FUENTE" text,
    "REFERENCIA" text,
    "DEBITO_LOCAL" numeric(18,4),
    "CREDITO_LOCAL" numeric(18,4),
    "DEBITO_DOLAR" numeric(18,4),
    "CREDITO_DOLAR" numeric(18,4),
    CONSTRAINT "PK_DIARIO" PRIMARY KEY ("ASIENTO", "CONSECUTIVO")
);

CREATE TABLE "TIPO_CAMBIO_HIST" (
    "TIPO_CAMBIO" text NOT NULL,
    "FECHA" timestamp NOT NULL,
    "USUARIO" text,
    "MONTO" numeric(18,4) NOT NULL,
    "NoteExistsFlag" int2 NOT NULL,
    "RecordDate" timestamp NOT NULL,
    "RowPointer" uuid NOT NULL,
    "CreatedBy" text,
    "UpdatedBy" text,
    "CreateDate" timestamp NOT NULL,
    CONSTRAINT "PK_TIPO_CAMBIO_HIST" PRIMARY KEY ("TIPO_CAMBIO", "FECHA")
);

ALTER TABLE "TIPO_CAMBIO_HIST" ALTER COLUMN "NoteExistsFlag" SET DEFAULT 0;
ALTER TABLE "TIPO_CAMBIO_HIST" ALTER COLUMN "RecordDate" SET DEFAULT now();
ALTER TABLE "TIPO_CAMBIO_HIST" ALTER COLUMN "RowPointer" SET DEFAULT gen_random_uuid();
ALTER TABLE "TIPO_CAMBIO_HIST" ALTER COLUMN "CreateDate" SET DEFAULT now();

-- Journal packages (Softland PAQUETE): the last entry number used by each package.
CREATE TABLE "PAQUETE" (
    "PAQUETE" text NOT NULL,
    "DESCRIPCION" text,
    "ULTIMO_ASIENTO" text,
    CONSTRAINT "PK_PAQUETE" PRIMARY KEY ("PAQUETE")
);

-- Journal-entry header of a revaluation: entry number, local and dollar totals (debit = credit) and date.
-- The package is the entry number's leading letters (Softland numbers entries as package + sequence).
CREATE FUNCTION "spInsertRevaloDiarioWeb"("ASIENTO" text, "COSTO_LOC" numeric, "COSTO_DOL" numeric, "FECHA" timestamp)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO "ASIENTO_DE_DIARIO" ("ASIENTO", "PAQUETE", "TIPO_ASIENTO", "FECHA", "CONTABILIDAD", "ORIGEN",
        "TOTAL_DEBITO_LOC", "TOTAL_CREDITO_LOC", "TOTAL_DEBITO_DOL", "TOTAL_CREDITO_DOL", "NOTAS")
    VALUES ($1, NULLIF(substring($1 from '^[A-Za-z]+'), ''), 'N', $4, 'A', 'CG',
        $2, $2, $3, $3, 'Revalorización QuadeVan');
$$;

-- One line of the journal entry ASIENTO.
CREATE FUNCTION "spInsertRevaloDetDiario"("ASIENTO" text, "CONSECUTIVO" int4, "CUENTA_CONTABLE" text, "FUENTE" text, "REFERENCIA" text, "DEBITO_LOC" numeric, "DEBITO_DOL" numeric, "CREDITO_LOC" numeric, "CREDITO_DOL" numeric)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO "DIARIO" ("ASIENTO", "CONSECUTIVO", "CUENTA_CONTABLE", "CENTRO_COSTO", "FUENTE", "REFERENCIA",
        "DEBITO_LOCAL", "DEBITO_DOLAR", "CREDITO_LOCAL", "CREDITO_DOLAR")
    VALUES ($1, $2, $3, NULL, $4, $5, $6, $7, $8, $9);
$$;

-- Records consecutivo as the last entry number used by journal package paquete (the row is created when missing).
CREATE FUNCTION "spUpdateWebPaquete"("paquete" text, "consecutivo" text)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO "PAQUETE" ("PAQUETE", "ULTIMO_ASIENTO") VALUES ($1, $2)
    ON CONFLICT ("PAQUETE") DO UPDATE SET "ULTIMO_ASIENTO" = EXCLUDED."ULTIMO_ASIENTO";
$$;
