-- Brings a schema renleren_uploadfile older than 1.1 up to 1.1, which added the table sistema
-- where the site records its version; harmless on a schema already at 1.1.
CREATE TABLE IF NOT EXISTS renleren_uploadfile.sistema (
    versao varchar(20)
);
