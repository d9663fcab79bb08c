-- T3's system database: the ledgers (one per account and year).
create table UA_Account (cAcc_Id nvarchar(3), cAcc_Name nvarchar(100), iYear smallint);
insert into UA_Account values ('001', '青橙咨询有限公司', 2026);
