-- A Kingdee ledger started in January 2026.
create table t_SystemProfile (FCategory nvarchar(30), FKey nvarchar(30), FValue nvarchar(255));
insert into t_SystemProfile values
  ('General', 'CompanyName', '柠檬商贸有限公司'), ('General', 'TaxType', '1'), ('General', 'Address', '杭州'),
  ('GL', 'StartYear', '2026'), ('GL', 'StartPeriod', '1'), ('GL', 'CurrentYear', '2026'), ('GL', 'CurrentPeriod', '3');

create table t_ItemClass (FItemClassID int, FName nvarchar(80), FType int);
insert into t_ItemClass values (1, '客户', 1), (2, '部门', 1), (8, '现金流量项目', 1), (9, '*系统项目*', 1), (3, '币别', 0);

create table t_Item (FItemID int, FItemClassID int, FNumber nvarchar(80), FName nvarchar(255));
insert into t_Item values (101, 1, 'C001', '青橙贸易'), (102, 1, 'C002', '蓝莓科技'), (201, 2, 'D01', '财务部'),
  (801, 8, 'CF01', '销售商品收到的现金'), (901, 9, 'S01', '系统');

create table t_ItemDetailV (FDetailID int, FItemClassID int, FItemID int);
insert into t_ItemDetailV values (0, 0, 0), (1, 1, -1), (2, 1, 101), (3, 1, 102);

create table t_Currency (FCurrencyID int, FNumber nvarchar(20), FName nvarchar(40), FExchangeRate float, FOperator nvarchar(2));
insert into t_Currency values (1, 'RMB', '人民币', 1, '*'), (2, 'USD', '美元', 7.1, '*'), (3, 'JPY', '日元', 20, '/');

create table t_MeasureUnit (FMeasureUnitID int, FName nvarchar(40));
insert into t_MeasureUnit values (0, '*'), (1, '件');

create table T_AcctGroup (FGroupID int, FClassID int);
insert into T_AcctGroup values (1, 1), (2, 2), (3, 3), (5, 5);

create table t_Account (FAccountID int, FParentID int, FNumber nvarchar(40), FName nvarchar(80), FGroupID int, FDC int,
  FDetailID int, FQuantities int, FMeasureUnitID int, FCurrencyID int, FAdjustRate int, FDelete int, FLevel int);
insert into t_Account values
  (1001, 0, '1001', '现金', 1, 1, 0, 0, 0, 1, 0, 0, 1),
  (1002, 0, '1002', '银行存款', 1, 1, 0, 0, 0, 0, 1, 0, 1),
  (1003, 1002, '1002.1', '工行美元户', 1, 1, 0, 0, 0, 2, 1, 0, 2),
  (1004, 1003, '1002.1.1', '工行美元一户', 1, 1, 0, 0, 0, 2, 1, 0, 3),
  (1122, 0, '1122', '应收账款', 1, 1, 1, 0, 0, 1, 0, 0, 1),
  (1405, 0, '1405', '库存商品', 1, 1, 0, 1, 1, 1, 0, 0, 1),
  (2202, 0, '2202', '应付账款', 2, -1, 0, 0, 0, 1, 0, 0, 1),
  (6001, 0, '6001', '主营业务收入', 5, -1, 0, 0, 0, 1, 0, 0, 1);

-- Balances are stored debit-positive; currency 0 rows are the all-currency totals.
create table t_Balance (FYear int, FPeriod int, FAccountID int, FDetailID int, FCurrencyID int,
  FBeginBalance money, FDebit money, FCredit money, FEndBalance money,
  FBeginBalanceFor money, FDebitFor money, FCreditFor money, FEndBalanceFor money);
insert into t_Balance values
  (2026, 1, 1001, 0, 1, 5000, 1000, 200, 5800, 5000, 1000, 200, 5800),
  (2026, 1, 1001, 0, 0, 5000, 1000, 200, 5800, 5000, 1000, 200, 5800),
  (2026, 1, 1002, 0, 1, 20000, 0, 1000, 19000, 20000, 0, 1000, 19000),
  (2026, 1, 1122, 0, 1, 3000, 500, 0, 3500, 3000, 500, 0, 3500),
  (2026, 1, 1122, 2, 1, 1000, 500, 0, 1500, 1000, 500, 0, 1500),
  (2026, 1, 1122, 3, 1, 2000, 0, 0, 2000, 2000, 0, 0, 2000),
  (2026, 1, 1405, 0, 1, 1000, 0, 0, 1000, 1000, 0, 0, 1000),
  (2026, 1, 2202, 0, 1, -4000, 0, 0, -4000, -4000, 0, 0, -4000),
  (2026, 1, 6001, 0, 1, 0, 0, 1500, -1500, 0, 0, 1500, -1500),
  (2026, 2, 1001, 0, 1, 5800, 0, 0, 5800, 5800, 0, 0, 5800);

create table t_QuantityBalance (FYear int, FPeriod int, FAccountID int, FDetailID int, FCurrencyID int,
  FBeginQty float, FDebitQty float, FCreditQty float, FEndQty float);
insert into t_QuantityBalance values (2026, 1, 1405, 0, 1, 10, 0, 0, 10);

create table t_VoucherGroup (FGroupID int, FName nvarchar(20));
insert into t_VoucherGroup values (1, '记'), (2, '收');

-- The first voucher row is in period 2 of 2027, a later year than the others, so the ledger's
-- periods run from January 2026 into 2027.
create table t_Voucher (FVoucherID int, FYear int, FPeriod int, FGroupID int, FNumber int, FDate datetime, FPosted int);
insert into t_Voucher values
  (1, 2027, 2, 1, 1, '2027-02-20 00:00:00', 1),
  (2, 2026, 1, 1, 1, '2026-01-05 00:00:00', 0),
  (3, 2026, 1, 2, 2, '2026-01-18 00:00:00', 1),
  (4, 2027, 2, 2, 1, '2027-02-25 00:00:00', 1);

create table t_VoucherEntry (FVoucherID int, FEntryID int, FExplanation nvarchar(255), FAccountID int, FDC int,
  FAmount money, FQuantity float, FUnitPrice float, FCurrencyID int, FExchangeRate float, FAmountFor money, FDetailID int);
insert into t_VoucherEntry values
  (1, 0, '收到美元货款', 1003, 1, 710, 0, 0, 2, 7.1, 100, 0),
  (1, 1, '收到美元货款', 1122, 0, 710, 0, 0, 1, 1, 710, 3),
  (2, 0, '现金销售', 1001, 1, 1000, 0, 0, 1, 1, 1000, 0),
  (2, 1, '现金销售', 6001, 0, 1000, 0, 0, 1, 1, 1000, 0),
  (3, 0, '赊销', 1122, 1, 500, 0, 0, 1, 1, 500, 2),
  (3, 1, null, 6001, 0, 500, 0, 0, 1, 1, 500, 0),
  (4, 0, '收到货款', 1001, 1, 300, 0, 0, 1, 1, 300, 0),
  (4, 1, '收到货款', 1122, 0, 300, 0, 0, 1, 1, 300, 0);
