-- b2b shop jobs B12-B22 (tests/Api.Tests/B2bShopTests.cs). Key prefix B, mobiles 1391000xxxx.
-- Customer B001 logs in on mina (password b001pass, stored as MD5); B001, B002 are salesman BS01's
-- customers, B003 is BS03's.
INSERT INTO bi_t_supcust_info (supcust_no, supcust_flag, sup_name, sup_addr, mobile, cust_level, is_branch, credit_amt, sale_man, open_id, is_bind)
VALUES ('B001', 'C', N'乙一饭店', N'乙市一路1号', '13910000101', '2', '0', 3000, 'BS01', 'oB001', '1')
INSERT INTO bi_t_supcust_info (supcust_no, supcust_flag, sup_name, sup_addr, mobile, cust_level, is_branch, credit_amt, sale_man, open_id, is_bind)
VALUES ('B002', 'C', N'乙二食堂', N'乙市二路2号', '13910000102', '1', '0', 1000, 'BS01', 'oB002', '1')
INSERT INTO bi_t_supcust_info (supcust_no, supcust_flag, sup_name, sup_addr, mobile, cust_level, is_branch, credit_amt, sale_man, open_id, is_bind)
VALUES ('B003', 'C', N'乙三酒楼', N'乙市三路3号', '13910000103', '1', '0', 0, 'BS03', 'oB003', '1')
INSERT INTO sa_t_mobile_oper (oper_id, oper_name, oper_pwd, login_no, display_flag) VALUES ('B001', N'乙一饭店', '4571c627e59fd87409f156cb5aea53d9', '13910000101', '1')
INSERT INTO sa_t_mobile_data_main (oper_id, supcust_no, create_time) VALUES ('B001', 'B001', '2026-01-01')
GO

-- Salesmen (passwords stored as upper-case MD5 of bsNNpass): BS01 unbound, BS02 bound but disabled,
-- BS03 bound, BS04 changes its password in the tests, BS06 registers customers.
INSERT INTO bi_t_people_info (oper_id, oper_name, pwd, mobile, status, is_bind, openid) VALUES ('BS01', N'乙业务一', '848C94C4EC1E684549868C5F042CEF2A', '13910000001', '1', '0', 'oBS01')
INSERT INTO bi_t_people_info (oper_id, oper_name, pwd, mobile, status, is_bind, openid) VALUES ('BS02', N'乙业务二', 'B69ACC07D54F6857D869C179086133B0', '13910000002', '0', '1', 'oBS02')
INSERT INTO bi_t_people_info (oper_id, oper_name, pwd, mobile, status, is_bind, openid) VALUES ('BS03', N'乙业务三', 'F26CD63ADC5DDFA24BB1A4A83D3F7674', '13910000003', '1', '1', 'oBS03')
INSERT INTO bi_t_people_info (oper_id, oper_name, pwd, mobile, status, is_bind, openid) VALUES ('BS04', N'乙业务四', '63EE3C6ED7DFDA33118FC9E6C5E572C2', '13910000004', '1', '0', 'oBS04')
INSERT INTO bi_t_people_info (oper_id, oper_name, pwd, mobile, status, is_bind, openid) VALUES ('BS06', N'乙业务六', '7F42B61751DF9EF35B44BAAF7725BE98', '13910000006', '1', '0', 'oBS06')
-- registrations: one under review (blocks its mobile), one refused (status 2, replaced on a new apply)
INSERT INTO tb_customer (cus_no, cus_name, mobile, cus_idcard, salesman_id, status, create_time) VALUES ('13910000091', N'乙审核中', '13910000091', '110105199003071239', 'BS05', '0', '2026-01-01')
INSERT INTO tb_customer (cus_no, cus_name, mobile, cus_idcard, salesman_id, status, create_time) VALUES ('13910000092', N'乙已拒绝', '13910000092', '320102198512124568', 'BS05', '2', '2026-01-01')
-- a refused registration, then one under review with another card
INSERT INTO tb_customer (cus_no, cus_name, mobile, cus_idcard, salesman_id, status, create_time) VALUES ('13910000093', N'乙又拒绝', '13910000093', '110105199002022347', 'BS05', '2', '2026-01-01')
INSERT INTO tb_customer (cus_no, cus_name, mobile, cus_idcard, salesman_id, status, create_time) VALUES ('13910000094', N'乙又审核', '13910000094', '110105199003033451', 'BS05', '0', '2026-01-01')
GO

-- BS01's reports: B001 sold 100 + 50 in the last 30 days (999 before), owes 200 (B002 owes 50);
-- orders: two today, one 40 days ago, one 400 days ago.
INSERT INTO sm_t_salesheet (sheet_no, branch_no, cust_no, oper_date, bus_date, approve_flag, total_amount, real_amount) VALUES ('BSS01', '0001', 'B001', dateadd(day, -1, getdate()), getdate(), '1', 100, 100)
INSERT INTO sm_t_salesheet (sheet_no, branch_no, cust_no, oper_date, bus_date, approve_flag, total_amount, real_amount) VALUES ('BSS02', '0001', 'B001', dateadd(day, -10, getdate()), dateadd(day, -10, getdate()), '0', 50, 50)
INSERT INTO sm_t_salesheet (sheet_no, branch_no, cust_no, oper_date, bus_date, approve_flag, total_amount, real_amount) VALUES ('BSS03', '0001', 'B001', dateadd(day, -60, getdate()), dateadd(day, -60, getdate()), '1', 999, 999)
INSERT INTO rp_t_accout_payrec_flow (supcust_no, supcust_flag, trans_no, pay_type, sheet_amount, paid_amount, free_money, oper_date) VALUES ('B001', 'C', 'SO', 1, 300, 100, 0, '2026-01-05')
INSERT INTO rp_t_accout_payrec_flow (supcust_no, supcust_flag, trans_no, pay_type, sheet_amount, paid_amount, free_money, oper_date) VALUES ('B001', 'C', 'SO', 1, 80, 70, 10, '2026-01-06')
INSERT INTO rp_t_accout_payrec_flow (supcust_no, supcust_flag, trans_no, pay_type, sheet_amount, paid_amount, free_money, oper_date) VALUES ('B002', 'C', 'SO', 1, 50, 0, 0, '2026-01-07')
INSERT INTO tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, cus_no, salesman_id) VALUES ('BORD01', '1', 1, 3, 30, 3, 30, getdate(), 'B001', 'BS01')
INSERT INTO tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, cus_no, salesman_id) VALUES ('BORD02', '1', 1, 2, 20, 2, 20, getdate(), 'B002', 'BS01')
INSERT INTO tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, cus_no, salesman_id) VALUES ('BORD03', '1', 1, 5, 55, 5, 55, dateadd(day, -40, getdate()), 'B001', 'BS01')
INSERT INTO tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, cus_no, salesman_id) VALUES ('BORD04', '1', 1, 9, 99, 9, 99, dateadd(day, -400, getdate()), 'B001', 'BS01')
GO

-- Goods and items (names start with 乙 so the voice lookup finds only these)
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, unit_no, sale_price, small_img_url, status, is_show_mall) VALUES ('B0001', 'B0001', N'乙白菜', 'B1', '6910000000011', N'斤', 3, 'b0001.jpg', '1', '1')
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, unit_no, sale_price, small_img_url, status, is_show_mall) VALUES ('B0002', 'B0002', N'乙包子', 'B1', N'个', 1.5, NULL, '1', '1')
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, unit_no, sale_price, small_img_url, status, is_show_mall) VALUES ('B0003', 'B0003', N'乙牛肉', 'B2', N'公斤', 80, 'b0003.jpg', '1', '1')
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, unit_no, sale_price, small_img_url, status, is_show_mall) VALUES ('B0004', 'B0004', N'乙包菜', 'B1', N'斤', 2, NULL, '1', '1')
INSERT INTO goods_std (goods_id, unit_no, prices, is_default) VALUES ('B0001', N'斤', '2.8,2.5', '1')
INSERT INTO goods_std (goods_id, unit_no, prices, is_default) VALUES ('B0003', N'公斤', '78,76', '1')
INSERT INTO bi_t_item_info (item_no, item_subno, item_name, item_clsno, unit_no, price, display_flag) VALUES ('B0001', 'B0001', N'乙白菜', 'B1', N'斤', 3, '1')
INSERT INTO bi_t_item_info (item_no, item_subno, item_name, item_clsno, unit_no, price, display_flag) VALUES ('B0002', 'B0002', N'乙包子', 'B1', N'个', 1.5, '1')
INSERT INTO bi_t_item_info (item_no, item_subno, item_name, item_clsno, unit_no, price, display_flag) VALUES ('B0003', 'B0003', N'乙牛肉', 'B2', 'KG', 80, '1')
-- B001's delivery note BSS01: B0001 and B0002 weighed (5 + 1, and 3) but shipped nothing, B0003 shipped
INSERT INTO sm_t_salesheet_detail (sheet_no, sheet_sort, uuid, item_no, unit_no, real_price, sale_price, sale_qnty, sale_money, other5) VALUES ('BSS01', 1, 'BU01', 'B0001', N'斤', 2.5, 2.5, 0, 0, N'缺货')
INSERT INTO sm_t_salesheet_detail (sheet_no, sheet_sort, uuid, item_no, unit_no, real_price, sale_price, sale_qnty, sale_money) VALUES ('BSS01', 2, 'BU02', 'B0002', N'个', 1.5, 1.5, 0, 0)
INSERT INTO sm_t_salesheet_detail (sheet_no, sheet_sort, uuid, item_no, unit_no, real_price, sale_price, sale_qnty, sale_money) VALUES ('BSS01', 3, 'BU03', 'B0003', 'KG', 76, 76, 2, 152)
INSERT INTO ot_weighing_task_bak (uuid, need_qty) VALUES ('BW01', 5)
INSERT INTO ot_weighing_task_bak (uuid, need_qty) VALUES ('BW02', 1)
INSERT INTO ot_weighing_task_bak (uuid, need_qty) VALUES ('BW03', 3)
INSERT INTO ot_weighing_task_bak (uuid, need_qty) VALUES ('BW04', 2)
INSERT INTO fl_relation_detail (flow_uuid, detail_uuid) VALUES ('BW01', 'BU01')
INSERT INTO fl_relation_detail (flow_uuid, detail_uuid) VALUES ('BW02', 'BU01')
INSERT INTO fl_relation_detail (flow_uuid, detail_uuid) VALUES ('BW03', 'BU02')
INSERT INTO fl_relation_detail (flow_uuid, detail_uuid) VALUES ('BW04', 'BU03')
GO

-- Banners of type B: B01 with two goods, B02 with one, B03 switched off
INSERT INTO ad (ad_id, ad_name, ad_text, ad_type, title_img, detail_img, goods_ids, status) VALUES ('B01', N'乙冬季蔬菜', N'白菜包子', 'B', 'ad/b01.jpg', 'ad/b01d.jpg,ad/b01e.jpg', 'B0001,B0002', '1')
INSERT INTO ad (ad_id, ad_name, ad_text, ad_type, title_img, detail_img, goods_ids, status) VALUES ('B02', N'乙牛肉节', NULL, 'B', 'ad/b02.jpg', 'ad/b02d.jpg', 'B0003', '1')
INSERT INTO ad (ad_id, ad_name, ad_text, ad_type, title_img, detail_img, goods_ids, status) VALUES ('B03', N'乙已下线', NULL, 'B', 'ad/b03.jpg', NULL, 'B0004', '0')
GO

-- Shop settings (merchant 1), where no other seed set them
INSERT INTO merchant_config (mc_id, ckey, cvalue) SELECT 1, 'peisong_amt', '100' WHERE NOT EXISTS (SELECT 1 FROM merchant_config WHERE ckey = 'peisong_amt')
INSERT INTO merchant_config (mc_id, ckey, cvalue) SELECT 1, 'take_fee', '8' WHERE NOT EXISTS (SELECT 1 FROM merchant_config WHERE ckey = 'take_fee')
INSERT INTO merchant_config (mc_id, ckey, cvalue) SELECT 1, 'wx_notice', N'满100元免配送费' WHERE NOT EXISTS (SELECT 1 FROM merchant_config WHERE ckey = 'wx_notice')
INSERT INTO merchant_config (mc_id, ckey, cvalue) SELECT 1, 'kefu_tel', '13910000201' WHERE NOT EXISTS (SELECT 1 FROM merchant_config WHERE ckey = 'kefu_tel')
INSERT INTO merchant_config (mc_id, ckey, cvalue) SELECT 1, 'peisong_tel', '13910000202' WHERE NOT EXISTS (SELECT 1 FROM merchant_config WHERE ckey = 'peisong_tel')
INSERT INTO merchant_config (mc_id, ckey, cvalue) SELECT 1, 'kefu_qrcode', 'mer/kefu.png' WHERE NOT EXISTS (SELECT 1 FROM merchant_config WHERE ckey = 'kefu_qrcode')
GO
