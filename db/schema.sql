-- The tables and the procedure that the procedures of src/ use, for PostgreSQL. Names as in
-- the cursors' SQL Server text, unquoted. Safe to load again.
CREATE TABLE IF NOT EXISTS OrgCUsuario (
	OrgCUseCod varchar(20) NOT NULL PRIMARY KEY,
	OrgCNomC varchar(100) NULL,
	OrgCUseEmail varchar(100) NULL,
	OrgCUseApePat varchar(50) NULL,
	OrgCUseNom varchar(50) NULL,
	OrgEstado char(1) NULL
);

CREATE TABLE IF NOT EXISTS TBCNFTAB40 (
	TABL_ID numeric(10) NOT NULL,
	TABL_PERM_USUARIO varchar(20) NOT NULL,
	TABL_PERM_EST varchar(1) NULL,
	TABL_PERM_NOMCOM varchar(100) NULL,
	TABL_PERM_INICIALES varchar(2) NULL,
	PRIMARY KEY (TABL_ID, TABL_PERM_USUARIO)
);

-- Fills the empty name and initials of the board members from their person's row: the full
-- name, and the first letter of the given name followed by that of the paternal surname.
CREATE OR REPLACE PROCEDURE usp_completar_datos()
LANGUAGE sql
AS $$
	UPDATE TBCNFTAB40 t SET
		TABL_PERM_NOMCOM = coalesce(nullif(t.TABL_PERM_NOMCOM, ''), u.OrgCNomC, ''),
		TABL_PERM_INICIALES = coalesce(nullif(t.TABL_PERM_INICIALES, ''), left(coalesce(u.OrgCUseNom, ''), 1) || left(coalesce(u.OrgCUseApePat, ''), 1))
	FROM OrgCUsuario u
	WHERE u.OrgCUseCod = t.TABL_PERM_USUARIO
		AND (coalesce(t.TABL_PERM_NOMCOM, '') = '' OR coalesce(t.TABL_PERM_INICIALES, '') = '');
$$;
