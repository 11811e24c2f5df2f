-- QuadeVan: opening a new member's savings account and contributions record.
-- Nothing in the application inserts AHORRO or APORTACION, yet the cash, savings, loan and payroll jobs
-- look them up for every member that Beneficiarios/SaveBeneficiarios registers (it inserts PERSONA only):
--   AHORRO by SOCIO (SolicitudLogic.Ahorros, AhorroController BuscarSocio/GetDatoSocio, CajaController.Create.cs
--   deposit, Retiro.cs withdrawal, PlanillaController.cs:332); its SALDO_ACTUAL is added to (CajaController.Create.cs).
--   APORTACION joined to PERSONA for the cash member search (CajaController.cs) and found by ID/SOCIO;
--   RETIROS is added to and subtracted from (CajaController.Retiro.cs, Anulacion.cs), so it starts at 0, not NULL.
-- This trigger opens both, one row each, when a PERSONA row is inserted: AHORRO with SALDO_ACTUAL 0 and
-- APORTACION with TIPO_DEDUCCION 1 (deducción por planilla) and RETIROS 0.

CREATE OR REPLACE FUNCTION "fn_persona_abrir_cuentas"() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO "AHORRO" ("SOCIO", "SALDO_ACTUAL") VALUES (NEW."ID", 0);
  INSERT INTO "APORTACION" ("SOCIO", "TIPO_DEDUCCION", "RETIROS") VALUES (NEW."ID", 1, 0);

  RETURN NULL;
END
$$;

CREATE OR REPLACE TRIGGER "tr_persona_abrir_cuentas"
AFTER INSERT ON "PERSONA"
FOR EACH ROW EXECUTE FUNCTION "fn_persona_abrir_cuentas"();

-- A new member contributes to funeral aid: nothing in the application sets PERSONA.AYUDA_FUNERAL when
-- Beneficiarios/SaveBeneficiarios registers a member, yet AFUNERALController lists members by "S" (contributing)
-- and "N" (excepted) only, charges the "S" ones (Create) and moves members between the two (RemovePersona*).
CREATE OR REPLACE FUNCTION "fn_persona_ayuda_funeral"() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
  NEW."AYUDA_FUNERAL" := COALESCE(NEW."AYUDA_FUNERAL", 'S');
  RETURN NEW;
END
$$;

CREATE OR REPLACE TRIGGER "tr_persona_ayuda_funeral"
BEFORE INSERT ON "PERSONA"
FOR EACH ROW EXECUTE FUNCTION "fn_persona_ayuda_funeral"();
