-- T3 ledger 001, year 2026: periods 1 and 2 are closed. Voucher numbers restart in each period and
-- each voucher type.
create table GL_mend (iperiod tinyint, bflag bit);
insert into GL_mend values (1, 1), (2, 1), (3, 0), (4, 0);

create table AccInformation (cSysID nvarchar(10), cID int, cValue nvarchar(100));
insert into AccInformation values ('GL', 1, '2026-01-01'), ('GL', 2, '2');

create table foreigncurrency (i_id int, cexch_code nvarchar(10), cexch_name nvarchar(20), nerror real, bcal bit);
insert into foreigncurrency values (1, 'RMB', '人民币', 1, 1), (2, 'USD', '美元', 7.1, 1), (3, 'JPY', '日元', 20, 0);

create table code (i_id int, ccode nvarchar(40), ccode_name nvarchar(80), cclass nvarchar(10), bproperty bit,
  bperson bit, bcus bit, bsup bit, bdept bit, bitem bit, cmeasure nvarchar(10), cexch_name nvarchar(20));
insert into code values
  (1, '1001', '库存现金', '资产', 1, 0, 0, 0, 0, 0, null, null),
  (2, '1002', '银行存款', '资产', 1, 0, 0, 0, 0, 0, null, null),
  (3, '100201', '工行美元户', '资产', 1, 0, 0, 0, 0, 0, null, '美元'),
  (4, '10020101', '工行美元一户', '资产', 1, 0, 0, 0, 0, 0, null, '美元'),
  (5, '1122', '应收账款', '资产', 1, 0, 1, 0, 0, 0, null, null),
  (6, '1405', '库存商品', '资产', 1, 0, 0, 0, 0, 0, '件', null),
  (7, '2202', '应付账款', '负债', 0, 0, 0, 1, 0, 0, null, null),
  (8, '6001', '主营业务收入', '损益', 0, 0, 0, 0, 0, 0, null, null),
  (9, '6602', '管理费用', '损益', 1, 1, 0, 0, 1, 1, null, null);

create table Department (cDepCode nvarchar(12), cDepName nvarchar(60));
insert into Department values ('1', '财务部'), ('2', '销售部');
create table Person (cPersonCode nvarchar(20), cPersonName nvarchar(40));
insert into Person values ('1', '张三');
create table Customer (cCusCode nvarchar(20), cCusName nvarchar(100));
insert into Customer values ('1', '青橙贸易'), ('2', '蓝莓科技'), ('A3', '柚子商行');
create table Vendor (cVenCode nvarchar(20), cVenName nvarchar(100));
insert into Vendor values ('1', '柠檬供应商');
create table fitem (citem_class nvarchar(2), ctable nvarchar(30));
insert into fitem values ('01', 'fitemss01');
create table fitemss01 (citemcode nvarchar(20), citemname nvarchar(60));
insert into fitemss01 values ('001', '研发项目A');

create table gl_accsum (ccode nvarchar(40), cexch_name nvarchar(20), iperiod tinyint,
  me money, md money, mc money, mb money, me_f money, md_f money, mc_f money, mb_f money,
  ne_s float, nd_s float, nc_s float, nb_s float);
insert into gl_accsum values
  ('1001', null, 1, 5000, 300, 200, 5100, 0, 0, 0, 0, 0, 0, 0, 0),
  ('1122', null, 1, 800, 1000, 0, 1800, 0, 0, 0, 0, 0, 0, 0, 0),
  ('100201', '美元', 1, 7100, 0, 0, 7100, 1000, 0, 0, 1000, 0, 0, 0, 0),
  ('6602', null, 1, 0, 300, 0, 300, 0, 0, 0, 0, 0, 0, 0, 0),
  ('1001', null, 2, 5100, 0, 0, 5100, 0, 0, 0, 0, 0, 0, 0, 0);

create table GL_accass (ccode nvarchar(40), cdept_id nvarchar(12), cperson_id nvarchar(20), ccus_id nvarchar(20),
  csup_id nvarchar(20), citem_class nvarchar(2), citem_id nvarchar(20), cexch_name nvarchar(20), iperiod tinyint,
  me money, md money, mc money, mb money, me_f money, md_f money, mc_f money, mb_f money,
  ne_s float, nd_s float, nc_s float, nb_s float);
insert into GL_accass values
  ('1122', null, null, '1', null, null, null, null, 1, 800, 0, 0, 800, 0, 0, 0, 0, 0, 0, 0, 0),
  ('6602', '1', '1', null, null, '01', '001', null, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0);

create table dsign (isignseq tinyint, csign nvarchar(4), ctext nvarchar(20));
insert into dsign values (1, '记', '记账凭证'), (2, '收', '收款凭证');

create table GL_accvouch (iperiod tinyint, isignseq tinyint, ino_id smallint, inid smallint, dbill_date datetime,
  cdigest nvarchar(120), ccode nvarchar(40), md money, mc money, nd_s float, nc_s float, cexch_name nvarchar(20),
  nfrat float, md_f money, mc_f money, cdept_id nvarchar(12), cperson_id nvarchar(20), ccus_id nvarchar(20),
  csup_id nvarchar(20), citem_class nvarchar(2), citem_id nvarchar(20), iflag int);
insert into GL_accvouch values
  (1, 1, 1, 1, '2026-01-10 00:00:00', '报销差旅费', '6602', 300, 0, 1, 0, null, 0, 0, 0, '1', '1', null, null, '01', '001', null),
  (1, 1, 1, 2, '2026-01-10 00:00:00', '报销差旅费', '1001', 0, 300, 0, 1, null, 0, 0, 0, null, null, null, null, null, null, null),
  (2, 1, 1, 1, '2026-02-12 00:00:00', '收到美元货款', '100201', 710, 0, 0, 0, '美元', 7.1, 100, 0, null, null, null, null, null, null, null),
  (2, 1, 1, 2, '2026-02-12 00:00:00', '收到美元货款', '1122', 0, 710, 0, 0, null, 0, 0, 0, null, null, '1', null, null, null, null),
  (2, 1, 3, 1, '2026-02-20 00:00:00', '作废凭证', '1001', 50, 0, 0, 0, null, 0, 0, 0, null, null, null, null, null, null, 1),
  (0, 1, 0, 1, '2026-01-01 00:00:00', '期初', '1001', 0, 0, 0, 0, null, 0, 0, 0, null, null, null, null, null, null, null),
  -- A period-1 receipt voucher stored after period 2's rows.
  (1, 2, 1, 1, '2026-01-15 00:00:00', '收到货款', '1001', 200, 0, 0, 0, null, 0, 0, 0, null, null, null, null, null, null, null),
  (1, 2, 1, 2, '2026-01-15 00:00:00', '收到货款', '1122', 0, 200, 0, 0, null, 0, 0, 0, null, null, 'A3', null, null, null, null);
