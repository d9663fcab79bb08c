-- Kingdee's account control database: the ledgers this server holds.
create table t_ad_kdAccount_gl (FDBName nvarchar(50), FAcctName nvarchar(100));
insert into t_ad_kdAccount_gl values ('AIS20260101', '柠檬商贸有限公司');
