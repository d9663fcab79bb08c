-- A T+ ledger; the importer reads no ledger data from T+.
create table GL_Doc (id int, code nvarchar(30));
