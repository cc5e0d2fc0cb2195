-- Installs the schema renleren_uploadfile at version 1.1 on a database that lacks it.
CREATE EXTENSION IF NOT EXISTS hstore;

CREATE OR REPLACE FUNCTION public.fnc_objectoexiste(tipo text, nome text, argumentos text) RETURNS boolean AS $$
    SELECT CASE upper(tipo)
        WHEN 'FUNCTION' THEN to_regprocedure(nome || '(' || argumentos || ')') IS NOT NULL
        ELSE to_regclass(nome) IS NOT NULL
    END;
$$ LANGUAGE sql STABLE;

CREATE SCHEMA renleren_uploadfile;

CREATE SEQUENCE renleren_uploadfile.arquivoupload_idarquivo;

CREATE TABLE renleren_uploadfile.arquivotextoupload (
    idarquivo bigint NOT NULL,
    sequencia integer NOT NULL,
    nomearquivo varchar(255) NOT NULL,
    linhaarquivo text,
    usuario integer,
    PRIMARY KEY (idarquivo, sequencia)
);

CREATE TABLE renleren_uploadfile.arquivoupload (
    idarquivo bigint PRIMARY KEY,
    nomearquivo varchar(255) NOT NULL,
    usuario integer,
    argumentos hstore,
    linhas integer NOT NULL,
    dataimportacao timestamp NOT NULL DEFAULT now()
);

CREATE TABLE renleren_uploadfile.sistema (
    versao varchar(20)
);

-- Called by the site inside the file's transaction once its lines are stored:
-- returns NULL when the file is processed, or a warning for the page.
CREATE FUNCTION renleren_uploadfile.fnc_arquivotextoupload_processar(p_idarquivo bigint, p_argumentos text) RETURNS text AS $$
DECLARE
    v_argumentos hstore := p_argumentos::hstore;
BEGIN
    INSERT INTO renleren_uploadfile.arquivoupload (idarquivo, nomearquivo, usuario, argumentos, linhas)
    SELECT idarquivo, min(nomearquivo), min(usuario), v_argumentos, count(*)
    FROM renleren_uploadfile.arquivotextoupload
    WHERE idarquivo = p_idarquivo
    GROUP BY idarquivo;

    IF NOT FOUND THEN
        RETURN 'Arquivo vazio: nenhuma linha importada.';
    END IF;
    RETURN NULL;
END;
$$ LANGUAGE plpgsql;
