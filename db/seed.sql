-- QuadeVan: catalogue rows whose IDs or codes the code names, and the administrator for sign-in.
-- Runs after schema.sql and rules.sql (db/pg.sh create). Keys are given explicitly; the identity
-- sequences are moved past them at the end so that rows added through the application don't collide.
-- No PERSONA (member) rows: members are registered through Beneficiarios/SaveBeneficiarios.

BEGIN;

-- Currencies. 1 = dollar, 2 = córdoba: CajaController.Anulacion.cs (TIPO_FONDO.MONEDA 1 "DOLARES",
-- 2 "CORDOBAS"); savings and loans are written with MONEDA 1 "por defecto a dolares" (CajaController.Create.cs).
-- The cash forms label denominations "DESCRIPCION--SIMBOLO" (CajaController.RetiroForm.cs).
INSERT INTO "TIPO_MONEDA" ("ID", "DESCRIPCION", "SIMBOLO", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  (1, 'Dólar', 'US$', 'sistema', now()),
  (2, 'Córdoba', 'C$', 'sistema', now());

-- Cash funds. 7 is the loans (and savings) fund, skipped by the fund-usage alert (CajaController.Create.cs,
-- Retiro.cs) and hard-coded for savings applied to loans and cheque withdrawals (AhorroController.cs:954,1372).
-- MONTO must not be 0: AlertaFondo divides SALDO_ACTUAL by it (CajaController.Montos.cs).
-- SALDO_ACTUAL = amount used (starts at 0), SALDO_RESTANTE = cash left (starts at MONTO); a reimbursement
-- may top SALDO_RESTANTE up to MONTO (CajaController.Create.cs).
INSERT INTO "TIPO_FONDO" ("ID", "DESCRIPCION", "MONTO", "MONEDA", "SALDO_RESTANTE", "SALDO_ACTUAL", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  (1, 'Fondo de divisas en córdobas',      200000.00, 2, 200000.00, 0, 'sistema', now()),
  (2, 'Fondo de divisas en dólares',         5000.00, 1,   5000.00, 0, 'sistema', now()),
  (3, 'Fondo de caja general en córdobas', 100000.00, 2, 100000.00, 0, 'sistema', now()),
  (4, 'Fondo de ayuda funeral',             50000.00, 2,  50000.00, 0, 'sistema', now()),
  (5, 'Fondo de caja general en dólares',    3000.00, 1,   3000.00, 0, 'sistema', now()),
  (6, 'Fondo de caja rápida',               10000.00, 1,  10000.00, 0, 'sistema', now()),
  (7, 'Fondo de préstamos y ahorro',        50000.00, 1,  50000.00, 0, 'sistema', now());

-- Cash-desk transactions and their fund (TRANSACCION_CAJA.FONDO is read by CajaController.Create.cs,
-- Retiro.cs, Anulacion.cs, PlanillaController via EnumTransaccionCaja, Utilidades/stm3w_Enums.cs).
--  1/2 divisas (Create.cs; 1 moves córdobas cantR/cantE, 2 dollars cantRD/cantED), 3 reembolso in córdobas
--  (Create.cs), 4 ayuda funeral D/R (Create.cs, Retiro.cs), 6 pago de préstamo (Create.cs; PTA_CAJA),
--  7 depósito de ahorro (Create.cs; DEPOSITO_AHORRO), 8 ahorro (annulled like 7, Anulacion.cs), 9 retiro de ahorro
--  (Retiro.cs, AhorroController.cs:1347), 10 aportaciones (Create.cs; APORTACION), 14 retiro caja rápida
--  (Retiro.cs, TiposPagoPrestamos.cs), 17 retiro de aportaciones (Retiro.cs). 3/5/13/15 are undone as fund reimbursements
--  by the fund's currency (Anulacion.cs); 11/15 print the savings voucher (Historial.cs). Create offers all
--  but 9/14/17, Retiro only 4/9/14/17 (CajaController.cs, RetiroForm.cs).
INSERT INTO "TRANSACCION_CAJA" ("ID_TRANSACCION_CAJA", "DESCRIPCION", "FONDO", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  ( 1, 'Compra de divisas',                    1, 'sistema', now()),
  ( 2, 'Venta de divisas',                     2, 'sistema', now()),
  ( 3, 'Reembolso de fondo en córdobas',       1, 'sistema', now()),
  ( 4, 'Ayuda funeral',                        4, 'sistema', now()),
  ( 5, 'Reembolso de fondo en dólares',        2, 'sistema', now()),
  ( 6, 'Pago de préstamo',                     7, 'sistema', now()),
  ( 7, 'Depósito de ahorro',                   7, 'sistema', now()),
  ( 8, 'Ahorro',                               7, 'sistema', now()),
  ( 9, 'Retiro de ahorro',                     7, 'sistema', now()),
  (10, 'Pago de aportaciones',                 3, 'sistema', now()),
  (11, 'Pago de afiliación',                   3, 'sistema', now()),
  (12, 'Ayuda voluntaria',                     3, 'sistema', now()),
  (13, 'Reembolso de fondo de ayuda funeral',  4, 'sistema', now()),
  (14, 'Retiro caja rápida',                   6, 'sistema', now()),
  (15, 'Reembolso de fondo de caja rápida',    6, 'sistema', now()),
  (16, 'Liquidación de socio',                 5, 'sistema', now()),
  (17, 'Retiro de aportaciones',               3, 'sistema', now());

-- Receipt numbering. Every Caja Create/Retiro and GetConsecutivo reads the TIPO 'CAJA' row of the
-- transaction, or else the one with TRANSACCION null (CajaController.Create.cs, Retiro.cs, Comprobantes.cs;
-- AhorroController.cs:928-935 for 6, :1347-1354 for 9). ULTIMO_VALOR is the number the next receipt takes:
-- it must convert with Convert.ToInt32 (Create.cs, Retiro.cs) and is then advanced by
-- SolicitudLogic.ProximoCodigo(v, v.Length + 1), which keeps the width until every position is 9, so it starts zero-padded.
-- The row of transaction 6 must be called 'RECUPERACION': AhorroController.cs:952/995 writes CAJA.CONSECUTIVO
-- and advances the counter by that name.
INSERT INTO "CONSECUTIVOS" ("CONSECUTIVO", "TIPO", "TRANSACCION", "ULTIMO_VALOR") VALUES
  ('COMPRA_DIVISAS',    'CAJA',    1, '00000001'),
  ('VENTA_DIVISAS',     'CAJA',    2, '00000001'),
  ('REEMBOLSO',         'CAJA',    3, '00000001'),
  ('AYUDA_FUNERAL',     'CAJA',    4, '00000001'),
  ('RECUPERACION',      'CAJA',    6, '00000001'),
  ('DEPOSITO_AHORRO',   'CAJA',    7, '00000001'),
  ('RETIRO_AHORRO',     'CAJA',    9, '00000001'),
  ('APORTACION',        'CAJA',   10, '00000001'),
  ('CAJA_RAPIDA',       'CAJA',   14, '00000001'),
  ('RETIRO_APORTACION', 'CAJA',   17, '00000001'),
  ('CAJA',              'CAJA', NULL, '00000001');

-- Pay types. 1 catorcenal (26 periods a year), 2 quincenal (24): PeriodoController.cs:182-399,
-- Prestamo_SolicitudController.cs:1908-1960. DIAS steps instalment dates and gives 365/DIAS instalments a
-- year (CajaController.DatoPrestamo.cs, Prestamo_SolicitudController.cs TablaAmortizacion); 0 would divide by zero.
INSERT INTO "TIPO_PAGO" ("ID", "DESCRIPCION", "DIAS", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  (1, 'Catorcenal', 14, 'sistema', now()),
  (2, 'Quincenal',  15, 'sistema', now());

-- Loan types: 1 regular (guarantor checks), 2 escolar, 3 caja rápida
-- (Prestamo_SolicitudController.cs:253/474/648, CajaRapidaController.cs:1287/1346, CajaController.TiposPagoPrestamos.cs).
INSERT INTO "TIPO_PRESTAMO" ("ID", "DESCRIPCION", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  (1, 'Préstamo regular',     'sistema', now()),
  (2, 'Préstamo escolar',     'sistema', now()),
  (3, 'Préstamo caja rápida', 'sistema', now());

-- States of applications and loans (PRESTAMO_SOLICITUD.ESTADO and PRESTAMO.ESTADO both point here).
-- 1 new application (Prestamo_SolicitudController.cs:366 and every insert, PrestamosController.Reestructuracion.cs),
-- 2 sent to the committee (creates APROBACION, Prestamo_SolicitudController.cs:1125), 5 denied (Edit offers
-- 2 and 5, :51), 4 approved and ready to formalize (PrestamosController.Listas.cs, FormalizacionForm.cs), 1/2/4/6 count as
-- open (:263, :489), 6 active loan (PrestamosController.Formalizacion.cs, CajaRapidaController), 7 closed: paid off,
-- guarantor changed or restructured (CajaController.Create.cs, PrestamosController.CambioFiador.cs, Reestructuracion.cs).
-- 3 is named by nothing in src; it is the committee's rejection (the voting module is not in src).
INSERT INTO "ESTADO_PRESTAMO" ("ID", "DESCRIPCION", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  (1, 'Solicitud ingresada',               'sistema', now()),
  (2, 'En revisión del comité de crédito', 'sistema', now()),
  (3, 'Rechazada por el comité de crédito','sistema', now()),
  (4, 'Aprobada',                          'sistema', now()),
  (5, 'Denegada',                          'sistema', now()),
  (6, 'Activo',                            'sistema', now()),
  (7, 'Reestructurado o cancelado',        'sistema', now());

-- Deduction types: the loan forms offer 1 and 2 (CajaRapidaController.cs:119, PrestamosController.FormalizacionForm.cs);
-- withdrawals and PriceSmart loans force 1 (CajaRapidaController.cs:683/890/1364). The trigger in rules.sql
-- opens each member's APORTACION with 1.
INSERT INTO "TIPO_DEDUCCION" ("ID", "DESCRIPCION") VALUES
  (1, 'Deducción por planilla'),
  (2, 'Pago directo en caja');

-- Loan settings per (TIPO_PRESTAMO, TIPO_PAGO): Prestamo_SolicitudController.cs:273-281 (PLAZO <= PLAZO_MAXIMO),
-- TablaAmortizacion :898-913 (INTERES, PLAZO_MINIMO, PLAZO_MAXIMO, CUOTA_X_YEAR), PrestamosController.Formalizacion.cs,
-- CajaRapidaController.cs:64/923/1287. INTERES is % per instalment (i = INTERES/100); PLAZO in months
-- (CUOTA_X_YEAR instalments a year) except type 3, whose PLAZO is the number of instalments.
-- Regular 18 % a year, school 12 % a year, caja rápida 2 % per instalment (also the withdrawal commission,
-- CajaRapidaController.cs:923) up to 10 instalments.
INSERT INTO "PRESTAMO_CONFIG" ("ID", "TIPO_PRESTAMO", "TIPO_PAGO", "INTERES", "PLAZO_MINIMO", "PLAZO_MAXIMO", "CUOTA_X_YEAR", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  (1, 1, 1, 0.6923, 6, 36, 26, 'sistema', now()),
  (2, 1, 2, 0.7500, 6, 36, 24, 'sistema', now()),
  (3, 2, 1, 0.4615, 1, 12, 26, 'sistema', now()),
  (4, 2, 2, 0.5000, 1, 12, 24, 'sistema', now()),
  (5, 3, 1, 2.0000, 1, 10, 26, 'sistema', now()),
  (6, 3, 2, 2.0000, 1, 10, 24, 'sistema', now());

-- General settings, row 1: the funeral-aid quota each contributing member pays per event, in córdobas
-- (AFUNERALController.cs:47 reads it for Create, :485 updates it, :193-196 charges it to every contributor).
INSERT INTO "CONFIGURACION" ("ID", "MONTO_AYUDA_FUNERAL") VALUES
  (1, 100.00);

-- Kinship. 2 = hijo(a): at most 5 children of beneficiary type 2 (BeneficiariosController.cs:84, :303).
INSERT INTO "PARENTESCO" ("ID", "DESCRIPCION", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  ( 1, 'Cónyuge',     'sistema', now()),
  ( 2, 'Hijo(a)',     'sistema', now()),
  ( 3, 'Padre',       'sistema', now()),
  ( 4, 'Madre',       'sistema', now()),
  ( 5, 'Hermano(a)',  'sistema', now()),
  ( 6, 'Abuelo(a)',   'sistema', now()),
  ( 7, 'Nieto(a)',    'sistema', now()),
  ( 8, 'Tío(a)',      'sistema', now()),
  ( 9, 'Sobrino(a)',  'sistema', now()),
  (10, 'Suegro(a)',   'sistema', now()),
  (11, 'Otro',        'sistema', now());

-- Beneficiary types: 1 savings beneficiary (at most 3, percentages up to 100), 2 funeral-aid beneficiary
-- (AFUNERALController.cs:79 lists type 2; at most 5 children), 3 beneficiary on the member's death (at most 1)
-- (BeneficiariosController.cs:83-85, messages at :100-200).
INSERT INTO "TIPO_BENEFICIARIO" ("ID", "DESCRIPCION", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  (1, 'Beneficiario de ahorro',                          'sistema', now()),
  (2, 'Beneficiario de ayuda funeral',                   'sistema', now()),
  (3, 'Beneficiario en caso de fallecimiento del socio', 'sistema', now());

-- Bills and coins for the cash-count grids (CajaController.cs, RetiroForm.cs: TIPO_DENOMINACION joined with
-- TIPO_MONEDA). CLASIFICACION 'B' billete, 'M' moneda. DENOMINACION_CAJA holds the counts of each receipt
-- (ID_CAJA, CONSECUTIVO, written by Caja Create/Retiro), so it starts empty.
INSERT INTO "TIPO_DENOMINACION" ("ID", "DESCRIPCION", "MONEDA", "CLASIFICACION", "VALOR") VALUES
  ( 1, 'Billete de 1000',  2, 'B', 1000.00),
  ( 2, 'Billete de 500',   2, 'B',  500.00),
  ( 3, 'Billete de 200',   2, 'B',  200.00),
  ( 4, 'Billete de 100',   2, 'B',  100.00),
  ( 5, 'Billete de 50',    2, 'B',   50.00),
  ( 6, 'Billete de 20',    2, 'B',   20.00),
  ( 7, 'Billete de 10',    2, 'B',   10.00),
  ( 8, 'Moneda de 10',     2, 'M',   10.00),
  ( 9, 'Moneda de 5',      2, 'M',    5.00),
  (10, 'Moneda de 1',      2, 'M',    1.00),
  (11, 'Moneda de 0.50',   2, 'M',    0.50),
  (12, 'Moneda de 0.25',   2, 'M',    0.25),
  (13, 'Moneda de 0.10',   2, 'M',    0.10),
  (14, 'Billete de 100',   1, 'B',  100.00),
  (15, 'Billete de 50',    1, 'B',   50.00),
  (16, 'Billete de 20',    1, 'B',   20.00),
  (17, 'Billete de 10',    1, 'B',   10.00),
  (18, 'Billete de 5',     1, 'B',    5.00),
  (19, 'Billete de 2',     1, 'B',    2.00),
  (20, 'Billete de 1',     1, 'B',    1.00),
  (21, 'Moneda de 0.25',   1, 'M',    0.25),
  (22, 'Moneda de 0.10',   1, 'M',    0.10),
  (23, 'Moneda de 0.05',   1, 'M',    0.05),
  (24, 'Moneda de 0.01',   1, 'M',    0.01);

-- Member actions (ACCION_SOCIO / ACC_CAMBIO.TIPO_ACCION; no controller names an ID).
INSERT INTO "TIPO_ACCION" ("ID", "DESCRIPCION", "ACTIVO") VALUES
  (1, 'Cambio de cuota de ahorro',        'S'),
  (2, 'Ahorro extraordinario',            'S'),
  (3, 'Retiro de ahorro',                 'S'),
  (4, 'Aplicación de ahorro a préstamo',  'S'),
  (5, 'Cambio de aportación',             'S');

-- Departments and municipalities of Nicaragua for the member form (PERSONA.DEPARTAMENTO / MUNICIPIO).
INSERT INTO "DEPARTAMENTO" ("ID", "DEPARTAMENTO1", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  (1, 'Managua',    'sistema', now()),
  (2, 'León',       'sistema', now()),
  (3, 'Masaya',     'sistema', now()),
  (4, 'Granada',    'sistema', now()),
  (5, 'Chinandega', 'sistema', now());

INSERT INTO "MUNICIPIO" ("ID", "MUNICIPIO1", "DEPARTAMENTO", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  ( 1, 'Managua',          1, 'sistema', now()),
  ( 2, 'Ciudad Sandino',   1, 'sistema', now()),
  ( 3, 'Tipitapa',         1, 'sistema', now()),
  ( 4, 'Ticuantepe',       1, 'sistema', now()),
  ( 5, 'León',             2, 'sistema', now()),
  ( 6, 'Nagarote',         2, 'sistema', now()),
  ( 7, 'La Paz Centro',    2, 'sistema', now()),
  ( 8, 'Masaya',           3, 'sistema', now()),
  ( 9, 'Nindirí',          3, 'sistema', now()),
  (10, 'Granada',          4, 'sistema', now()),
  (11, 'Nandaime',         4, 'sistema', now()),
  (12, 'Chinandega',       5, 'sistema', now()),
  (13, 'Corinto',          5, 'sistema', now());

-- Agencies (PERSONA.AGENCIA; PlanillaController.cs:890 lists them, AhorroController GetDatoSocio shows the name).
INSERT INTO "AGENCIA" ("ID", "NOMBRE", "DIRECCION", "TELEFONO", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  (1, 'Oficina Central', 'Managua, Km 4 Carretera a Masaya', '2255-1000', 'sistema', now()),
  (2, 'Sucursal León',   'León, costado norte de la Catedral, 1 c. al este', '2311-2000', 'sistema', now());

-- Professions (ProfesionsController catalogue).
INSERT INTO "PROFESION" ("ID", "DESCRIPCION", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  (1, 'Contador(a)',                'sistema', now()),
  (2, 'Administrador(a) de empresas','sistema', now()),
  (3, 'Ingeniero(a)',               'sistema', now()),
  (4, 'Abogado(a)',                 'sistema', now()),
  (5, 'Secretario(a)',              'sistema', now()),
  (6, 'Técnico(a)',                 'sistema', now()),
  (7, 'Conductor(a)',               'sistema', now()),
  (8, 'Operario(a)',                'sistema', now());

-- Loan purposes (PRESTAMO_SOLICITUD.REFERENCIA / PRESTAMO.REFERENCIA; Referencia_PrestamoController catalogue).
INSERT INTO "REFERENCIA_PRESTAMO" ("ID", "DESCRIPCION", "USUARIO_CREACION", "FECHA_CREACION") VALUES
  (1, 'Consumo personal',            'sistema', now()),
  (2, 'Mejora de vivienda',          'sistema', now()),
  (3, 'Educación',                   'sistema', now()),
  (4, 'Salud',                       'sistema', now()),
  (5, 'Compra de vehículo',          'sistema', now()),
  (6, 'Pago de deudas',              'sistema', now()),
  (7, 'Negocio o emprendimiento',    'sistema', now());

-- Exchange rates are entered by users (TipoCambioController). One starting row is needed:
-- SolicitudLogic.GetTipoCambio falls back to the latest day on record with .First(), which throws on an
-- empty table (SolicitudLogic.cs:486), and the savings lookup calls it for every member
-- (AhorroController.cs:126; also Prestamo_SolicitudController.cs:2004, PlanillaController.cs:314).
-- The row is dated in the past so that it does not block entering today's rate (TipoCambioController.cs:64).
INSERT INTO "TIPO_CAMBIO" ("ID", "FECHA", "COMPRA", "VENTA") VALUES
  (1, '2026-01-01', 36.3000, 36.9500);

-- Administrator for sign-in: user 'admin', password 'Admin.2026', role 'Administrador' (the only role the
-- controllers require, [AccessDeniedAuthorize(Roles = "Administrador")]). PasswordHash is the stand-in's
-- format (stubs/Identity/Identity.cs PasswordHasher): base64 of a 16-byte salt followed by the 32-byte
-- PBKDF2-HMAC-SHA1 key, 1000 iterations; salt 5a1f3c9e2b7d48a6c0e4f19b3d2a7c58.
-- "Discriminator": the stand-in's RoleStore<ApplicationRole> makes EF map ApplicationRole : IdentityRole as
-- table-per-hierarchy (Models/ApplicationRoleManager.cs), so the row is an 'ApplicationRole'.
INSERT INTO "AspNetRoles" ("Id", "Name", "Discriminator") VALUES
  ('7c1e2a4b-3d5f-4e6a-9b8c-1d2e3f4a5b6c', 'Administrador', 'ApplicationRole');

INSERT INTO "AspNetUsers" ("Id", "Email", "EmailConfirmed", "PasswordHash", "SecurityStamp", "PhoneNumber",
                           "PhoneNumberConfirmed", "TwoFactorEnabled", "LockoutEndDateUtc", "LockoutEnabled",
                           "AccessFailedCount", "UserName", "Name", "isActive") VALUES
  ('3f9a6b2c-8d4e-4f1a-b7c5-2e6d9a0b1c3f', NULL, false,
   'Wh88nit9SKbA5PGbPSp8WFYpS9CGuK/9GzjXv9Xt7hH7zmIqNxsdAXuKFH1yFqyB',
   'e4b7c1d9-2a6f-4c3e-8b5d-9f0a1e2c3d4b', NULL, false, false, NULL, false, 0, 'admin', 'Administrador', true);

INSERT INTO "AspNetUserRoles" ("UserId", "RoleId") VALUES
  ('3f9a6b2c-8d4e-4f1a-b7c5-2e6d9a0b1c3f', '7c1e2a4b-3d5f-4e6a-9b8c-1d2e3f4a5b6c');

-- Move the identity sequences past the explicit keys (tables whose key is not an identity are skipped).
DO $$
DECLARE
  r record;
  s text;
BEGIN
  FOR r IN SELECT * FROM (VALUES
      ('TIPO_MONEDA', 'ID'), ('TIPO_FONDO', 'ID'), ('TRANSACCION_CAJA', 'ID_TRANSACCION_CAJA'),
      ('TIPO_PAGO', 'ID'), ('TIPO_PRESTAMO', 'ID'), ('ESTADO_PRESTAMO', 'ID'), ('TIPO_DEDUCCION', 'ID'),
      ('PRESTAMO_CONFIG', 'ID'), ('CONFIGURACION', 'ID'), ('PARENTESCO', 'ID'), ('TIPO_BENEFICIARIO', 'ID'),
      ('TIPO_DENOMINACION', 'ID'), ('TIPO_ACCION', 'ID'), ('DEPARTAMENTO', 'ID'), ('MUNICIPIO', 'ID'),
      ('AGENCIA', 'ID'), ('PROFESION', 'ID'), ('REFERENCIA_PRESTAMO', 'ID'), ('TIPO_CAMBIO', 'ID')) AS v(t, c)
  LOOP
    s := pg_get_serial_sequence(format('%I', r.t), r.c);
    IF s IS NOT NULL THEN
      EXECUTE format('SELECT setval(%L, (SELECT max(%I) FROM %I))', s, r.c, r.t);
    END IF;
  END LOOP;
END
$$;

COMMIT;
