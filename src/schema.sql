-- The two databases that the program reads, in their plainest form. Loaded by setup.sh; safe to load again.
SELECT 'CREATE DATABASE "EzLabel"' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'EzLabel')\gexec
SELECT 'CREATE DATABASE "IXM_Operation"' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'IXM_Operation')\gexec

\connect "EzLabel"
CREATE TABLE IF NOT EXISTS bus_shipments (
    "Hawb_No" text, "Shipment_Date" timestamp, "Total_Weight" numeric, "Status" text, "Hub" text, "IsMetro" boolean);
CREATE OR REPLACE VIEW "vw_bus_shipments_AustraliaPost" AS SELECT * FROM bus_shipments;
CREATE TABLE IF NOT EXISTS "Core_Variables" ("Name" text PRIMARY KEY, "Value" text);
-- The .rdlc is looked for in the folder the program runs from, where the build puts it.
INSERT INTO "Core_Variables" VALUES ('ReportPath', '.') ON CONFLICT DO NOTHING;

\connect "IXM_Operation"
CREATE TABLE IF NOT EXISTS "OP_HAWB_TRANS" (
    "HAWB_NO" text, "CHECKPOINT_CODE" text, "XR2_AGENT_CODE" text, "TRANS_DATETIME" timestamp NOT NULL);
