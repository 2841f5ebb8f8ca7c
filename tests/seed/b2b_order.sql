-- Test data of B23-B31 (cart, orders, WeChat pay, delivery notes, recharge): keys with prefix C.
-- Customers log in with sa_t_mobile_oper (oper_id = customer number, password stored as MD5):
-- C001 / c001pass (head office of group CG01, on branch 0003, mina), C002 / c002pass (same group, weixin),
-- C003 / c003pass (no head office).
INSERT INTO sa_t_mobile_oper (oper_id, oper_name, oper_pwd, login_no, oper_type, display_flag) VALUES ('C001', N'城东饭店', '7d4a65230cd42fc3accac2a8332074f9', '13920000001', '1', '1')
INSERT INTO sa_t_mobile_oper (oper_id, oper_name, oper_pwd, login_no, oper_type, display_flag) VALUES ('C002', N'城西食堂', '4698afd0da9be5636cbd3f46216f16d8', '13920000002', '1', '1')
INSERT INTO sa_t_mobile_oper (oper_id, oper_name, oper_pwd, login_no, oper_type, display_flag) VALUES ('C003', N'城南面馆', 'fe25001f05473b4d2f900eb6674d9e62', '13920000003', '1', '1')
INSERT INTO sa_t_mobile_data_main (oper_id, supcust_no, create_time) VALUES ('C001', 'C001', '2026-01-01')
INSERT INTO sa_t_mobile_data_main (oper_id, supcust_no, create_time) VALUES ('C002', 'C002', '2026-01-01')
INSERT INTO sa_t_mobile_data_main (oper_id, supcust_no, create_time) VALUES ('C003', 'C003', '2026-01-01')
INSERT INTO bi_t_supcust_info (supcust_no, supcust_flag, sup_name, sup_man, sup_addr, sup_tel, mobile, cust_level, is_branch, supcust_group, credit_amt, sale_man, open_id, is_bind) VALUES ('C001', 'C', N'城东饭店', N'王东', N'东街1号', '13920000001', '13920000001', '1', '1', 'CG01', 10000, 'CS01', 'oC001openid', '1')
INSERT INTO bi_t_supcust_info (supcust_no, supcust_flag, sup_name, sup_man, sup_addr, sup_tel, mobile, cust_level, is_branch, supcust_group, credit_amt, sale_man, open_id, is_bind) VALUES ('C002', 'C', N'城西食堂', N'李西', N'西街2号', '13920000002', '13920000002', '2', '0', 'CG01', 10000, 'CS01', 'oC002openid', '1')
INSERT INTO bi_t_supcust_info (supcust_no, supcust_flag, sup_name, sup_man, sup_addr, sup_tel, mobile, cust_level, is_branch, supcust_group, credit_amt, sale_man, open_id, is_bind) VALUES ('C003', 'C', N'城南面馆', N'赵南', N'南街3号', '13920000003', '13920000003', '1', '0', 'CG03', 0, 'CS01', 'oC003openid', '1')
INSERT INTO bi_t_supcust_branch_rela (supcust_no, supcust_flag, branch_no, display_flag) VALUES ('C001', 'C', '0003', '1')
INSERT INTO tr_address (ads_id, cus_no, company, sname, mobile, address, is_default, create_time) VALUES (3001, 'C001', N'城东饭店', N'王东', '13920000001', N'东街1号后厨', '1', '2026-01-01')
INSERT INTO tr_address (ads_id, cus_no, company, sname, mobile, address, is_default, create_time) VALUES (3002, 'C002', N'城西食堂', N'李西', '13920000002', N'西街2号仓库', '1', '2026-01-01')
GO
-- Goods C0001..C0003 in classes C1, C2: level prices in goods_std (level 1 first), C001's own price of C0003.
INSERT INTO goods_cls (cls_id, cls_no, cls_name, status, is_show_mall) VALUES ('C1', 'C1', N'丙蔬菜', '1', '1')
INSERT INTO goods_cls (cls_id, cls_no, cls_name, status, is_show_mall) VALUES ('C2', 'C2', N'丙肉类', '1', '1')
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, unit_no, sale_price, small_img_url, status, is_show_mall) VALUES ('C0001', 'C0001', N'大白菜', 'C1', '6920000000011', N'斤', 5, 'c0001.jpg', '1', '1')
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, unit_no, sale_price, small_img_url, status, is_show_mall) VALUES ('C0002', 'C0002', N'土豆', 'C1', '6920000000028', N'斤', 3, 'c0002.jpg', '1', '1')
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, unit_no, sale_price, small_img_url, status, is_show_mall) VALUES ('C0003', 'C0003', N'牛腱肉', 'C2', '6920000000035', N'斤', 60, 'c0003.jpg', '1', '1')
INSERT INTO goods_std (goods_id, unit_no, prices, is_default) VALUES ('C0001', N'斤', '4.5,4', '1')
INSERT INTO goods_std (goods_id, unit_no, prices, is_default) VALUES ('C0002', N'斤', '2.8,2.6', '1')
INSERT INTO goods_std (goods_id, unit_no, prices, is_default) VALUES ('C0003', N'斤', '58,56', '1')
INSERT INTO bi_t_cust_price (cust_id, item_no, new_price) VALUES ('C001', 'C0003', 55)
INSERT INTO bi_t_item_info (item_no, item_subno, item_name, item_clsno, unit_no, barcode, price, display_flag, is_show_mall) VALUES ('C0001', 'C0001', N'大白菜', 'C1', N'斤', '6920000000011', 5, '1', '1')
INSERT INTO bi_t_item_info (item_no, item_subno, item_name, item_clsno, unit_no, barcode, price, display_flag, is_show_mall) VALUES ('C0002', 'C0002', N'土豆', 'C1', N'斤', '6920000000028', 3, '1', '1')
INSERT INTO bi_t_item_info (item_no, item_subno, item_name, item_clsno, unit_no, barcode, price, display_flag, is_show_mall) VALUES ('C0003', 'C0003', N'牛腱肉', 'C2', N'斤', '6920000000035', 60, '1', '0')
GO
-- The shop (one merchant, mc_id 1): WeChat pay account of the pay stand-in's merchant 1230000109, and
-- its settings. Another seed file may hold the same keys: a row is added only when missing.
INSERT INTO merchant (mc_id, mc_name, wx_appid, wx_secret, wx_mcid, wx_paykey) SELECT 1, N'鲜达批发', 'wx_b2b_app', 'b2b_secret', '1230000109', '0123456789abcdefghijklmnopqrstuv' WHERE NOT EXISTS (SELECT 1 FROM merchant WHERE mc_id = 1)
INSERT INTO merchant_config (mc_id, ckey, cvalue) SELECT 1, 'start_time', '00:00' WHERE NOT EXISTS (SELECT 1 FROM merchant_config WHERE ckey = 'start_time')
INSERT INTO merchant_config (mc_id, ckey, cvalue) SELECT 1, 'end_time', '23:59:59' WHERE NOT EXISTS (SELECT 1 FROM merchant_config WHERE ckey = 'end_time')
INSERT INTO merchant_config (mc_id, ckey, cvalue) SELECT 1, 'peisong_amt', '100' WHERE NOT EXISTS (SELECT 1 FROM merchant_config WHERE ckey = 'peisong_amt')
INSERT INTO merchant_config (mc_id, ckey, cvalue) SELECT 1, 'take_fee', '8' WHERE NOT EXISTS (SELECT 1 FROM merchant_config WHERE ckey = 'take_fee')
INSERT INTO merchant_config (mc_id, ckey, cvalue) SELECT 1, 'tr_wxpay', '1' WHERE NOT EXISTS (SELECT 1 FROM merchant_config WHERE ckey = 'tr_wxpay')
GO
-- Recharge bonuses (is_stop '1' = in force): 30000 -> 6666, 50000 -> 8888; one stopped, one expired.
INSERT INTO pos_t_vip_pcash (start_cash, give_cash, start_date, end_date, is_stop) VALUES (30000, 6666, '2020-01-01', '2099-12-31', '1')
INSERT INTO pos_t_vip_pcash (start_cash, give_cash, start_date, end_date, is_stop) VALUES (50000, 8888, '2020-01-01', '2099-12-31', '1')
INSERT INTO pos_t_vip_pcash (start_cash, give_cash, start_date, end_date, is_stop) VALUES (30000, 9999, '2020-01-01', '2099-12-31', '0')
INSERT INTO pos_t_vip_pcash (start_cash, give_cash, start_date, end_date, is_stop) VALUES (30000, 7777, '2020-01-01', '2020-12-31', '1')
GO
-- A recipe and a menu booking of C001 (orders from menu bookings); recipe numbers are numeric, as
-- FomulaService numbers new ones max + 1.
INSERT INTO bi_t_formula_main (formula_no, formula_name, price, display_flag, formula_type, supcust_no, oper_id, oper_date) VALUES ('300001', N'醋溜白菜', 20, '1', N'热菜', 'C001', 'C001', '2026-01-01')
INSERT INTO bi_t_formula_detail (formula_no, flow_id, item_no, qty, unit_no, price, unit_factor) VALUES ('300001', 1, 'C0001', 2, N'斤', 4.5, 1)
INSERT INTO bi_t_formula_detail (formula_no, flow_id, item_no, qty, unit_no, price, unit_factor) VALUES ('300001', 2, 'C0002', 3, N'斤', 2.8, 1)
INSERT INTO co_t_menu_order_main (sheet_no, supcust_no, display_flag, use_date1, use_date2, oper_id, oper_date) VALUES ('CM0001', 'C001', '1', '2026-12-20', '2026-12-20', 'C001', '2026-01-01')
INSERT INTO co_t_menu_order_detail (sheet_no, flow_id, formula_no, qty, menu_type, use_type) VALUES ('CM0001', 1, '300001', 1, N'午餐', N'堂食')
GO
-- Orders already placed: C0000000001/2 of C001 delivered by sale sheets CSS0001 (approved) and
-- CSS0002 (not approved yet), C0000000003 of C002 waiting for delivery, C0000000004 of C001 for
-- pickup; C001's customer returns CRI0001 (January) and CRI0002 (February).
INSERT INTO tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, sname, mobile, address, send_status, pay_type, build_status, distribution_type, open_type, cus_no, salesman_id, branch_no, sheet_no) VALUES ('C0000000001', '1', 1, 11, 100, 11, 100, dateadd(day, -3, getdate()), N'王东', '13920000001', N'东街1号后厨', '1', '1', '1', '0', '0', 'C001', 'CS01', '0001', 'CSO0001')
INSERT INTO tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, sname, mobile, address, send_status, pay_type, build_status, distribution_type, open_type, cus_no, salesman_id, branch_no, sheet_no) VALUES ('C0000000002', '1', 1, 10, 28, 10, 28, dateadd(day, -2, getdate()), N'王东', '13920000001', N'东街1号后厨', '1', '1', '1', '0', '0', 'C001', 'CS01', '0001', 'CSO0002')
INSERT INTO tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, sname, mobile, address, send_status, pay_type, build_status, distribution_type, open_type, cus_no, salesman_id, branch_no, sheet_no) VALUES ('C0000000003', '1', 1, 5, 20, 5, 20, dateadd(hour, -1, getdate()), N'李西', '13920000002', N'西街2号仓库', '0', '0', '1', '0', '0', 'C002', 'CS01', '0001', 'CSO0003')
INSERT INTO tr_order (ord_id, status, mc_id, qty, amount, enable_qty, enable_amount, create_time, sname, mobile, address, send_status, pay_type, build_status, distribution_type, open_type, cus_no, salesman_id, branch_no, sheet_no, to_the_code) VALUES ('C0000000004', '1', 1, 2, 9, 2, 9, dateadd(hour, -2, getdate()), N'王东', '13920000001', N'东街1号后厨', '0', '1', '1', '1', '0', 'C001', 'CS02', '0001', 'CSO0004', '654321')
INSERT INTO tr_order_item (ord_id, row_index, goods_id, qty, price, amount, enable) VALUES ('C0000000001', 1, 'C0001', 10, 4.5, 45, '1')
INSERT INTO tr_order_item (ord_id, row_index, goods_id, qty, price, amount, enable) VALUES ('C0000000001', 2, 'C0003', 1, 55, 55, '1')
INSERT INTO tr_order_item (ord_id, row_index, goods_id, qty, price, amount, enable) VALUES ('C0000000002', 1, 'C0002', 10, 2.8, 28, '1')
INSERT INTO tr_order_item (ord_id, row_index, goods_id, qty, price, amount, enable) VALUES ('C0000000003', 1, 'C0001', 5, 4, 20, '1')
INSERT INTO tr_order_item (ord_id, row_index, goods_id, qty, price, amount, enable) VALUES ('C0000000004', 1, 'C0001', 2, 4.5, 9, '1')
INSERT INTO sm_t_salesheet (sheet_no, branch_no, cust_no, voucher_no, oper_id, oper_date, approve_flag, total_amount, real_amount) VALUES ('CSS0001', '0001', 'C001', 'CSO0001', '1001', '2026-01-11 08:00:00', '1', 100, 100)
INSERT INTO sm_t_salesheet (sheet_no, branch_no, cust_no, voucher_no, oper_id, oper_date, approve_flag, total_amount, real_amount) VALUES ('CSS0002', '0001', 'C001', 'CSO0002', '1001', '2026-01-12 08:00:00', '0', 28, 28)
INSERT INTO sm_t_salesheet_detail (sheet_no, sheet_sort, uuid, item_no, unit_no, real_price, sale_price, sale_qnty, sale_money) VALUES ('CSS0001', 1, 'CU0001', 'C0001', N'斤', 4.5, 4.5, 10, 45)
INSERT INTO sm_t_salesheet_detail (sheet_no, sheet_sort, uuid, item_no, unit_no, real_price, sale_price, sale_qnty, sale_money) VALUES ('CSS0001', 2, 'CU0002', 'C0003', N'斤', 55, 55, 1, 55)
INSERT INTO sm_t_salesheet_detail (sheet_no, sheet_sort, uuid, item_no, unit_no, real_price, sale_price, sale_qnty, sale_money) VALUES ('CSS0002', 1, 'CU0003', 'C0002', N'斤', 2.8, 2.8, 10, 28)
INSERT INTO ic_t_inout_store_master (sheet_no, trans_no, supcust_no, branch_no, inout_amount, total_amount, approve_flag, oper_date) VALUES ('CRI0001', 'D', 'C001', '0001', 11.8, 11.8, '1', '2026-01-13 10:00:00')
INSERT INTO ic_t_inout_store_master (sheet_no, trans_no, supcust_no, branch_no, inout_amount, total_amount, approve_flag, oper_date) VALUES ('CRI0002', 'D', 'C001', '0001', 55, 55, '0', '2026-02-03 10:00:00')
INSERT INTO ic_t_inout_store_detail (flow_id, sheet_no, item_no, unit_no, in_qty, valid_price, sub_amount) VALUES (1, 'CRI0001', 'C0001', N'斤', 2, 4.5, 9)
INSERT INTO ic_t_inout_store_detail (flow_id, sheet_no, item_no, unit_no, in_qty, valid_price, sub_amount) VALUES (2, 'CRI0001', 'C0002', N'斤', 1, 2.8, 2.8)
INSERT INTO ic_t_inout_store_detail (flow_id, sheet_no, item_no, unit_no, in_qty, valid_price, sub_amount) VALUES (1, 'CRI0002', 'C0003', N'斤', 1, 55, 55)
GO
