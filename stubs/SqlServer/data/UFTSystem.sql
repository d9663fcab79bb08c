-- T+'s system database: its ledgers.
create table EAP_Account (DsName nvarchar(50), cAcc_Name nvarchar(100));
insert into EAP_Account values ('UFTData001', '蓝莓科技有限公司');
