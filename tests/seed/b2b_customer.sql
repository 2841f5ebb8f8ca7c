-- b2b customer and catalogue jobs B1-B11 (tests/Api.Tests/B2bCustomerTests.cs). Key prefix A.
-- A001 head office of group A1 (level 2, plain password), A002 its branch (level 1, MD5 password),
-- A003 a customer with no group (level 3) whose password the tests change, A004 (no level) not bound yet.

INSERT INTO bi_t_supcust_info (supcust_no, supcust_flag, sup_name, sup_addr, mobile, cust_level, is_branch, supcust_group, credit_amt, open_id, is_bind)
VALUES ('A001', 'C', N'甲一超市', N'甲市一路1号', '13900000001', '2', '1', 'A1', 5000, 'oA001', '1')
INSERT INTO bi_t_supcust_info (supcust_no, supcust_flag, sup_name, sup_addr, mobile, cust_level, is_branch, supcust_group, credit_amt, open_id, is_bind)
VALUES ('A002', 'C', N'甲二分店', N'甲市二路2号', '13900000002', '1', '0', 'A1', 1000, 'oA002', '1')
INSERT INTO bi_t_supcust_info (supcust_no, supcust_flag, sup_name, sup_addr, mobile, cust_level, is_branch, supcust_group, credit_amt, open_id, is_bind)
VALUES ('A003', 'C', N'甲三食堂', N'甲市三路3号', '13900000003', '3', '0', NULL, 0, 'oA003', '0')
INSERT INTO bi_t_supcust_info (supcust_no, supcust_flag, sup_name, sup_addr, mobile, cust_level, is_branch, supcust_group, credit_amt, open_id, is_bind)
VALUES ('A004', 'C', N'甲四饭店', N'甲市四路4号', '13900000004', '', '0', 'A1', 0, NULL, '0')
INSERT INTO tb_customer (cus_no, cus_name, cus_level, cus_start_date, cus_end_date, mobile, cus_idcard, cus_area, contact_address, detail_address, status, create_time)
VALUES ('A001', N'甲一超市', '2', '2026-01-01', '2027-12-31', '13900000001', '110101199001011234', N'甲区', N'甲市一路', N'甲市一路1号二楼', '1', '2026-01-02 08:30:00')

INSERT INTO sa_t_mobile_oper (oper_id, oper_name, oper_pwd, login_no) VALUES ('A001', N'甲一超市', 'A001pw', '13900000001')
INSERT INTO sa_t_mobile_oper (oper_id, oper_name, oper_pwd, login_no) VALUES ('A002', N'甲二分店', '512315f926527de34c7256c205b243e5', '13900000002')
INSERT INTO sa_t_mobile_oper (oper_id, oper_name, oper_pwd, login_no) VALUES ('A003', N'甲三食堂', 'a003pw', '13900000003')
INSERT INTO sa_t_mobile_oper (oper_id, oper_name, oper_pwd, login_no) VALUES ('A004', N'甲四饭店', 'a004pw', '13900000004')
INSERT INTO sa_t_mobile_data_main (oper_id, supcust_no, create_time) VALUES ('A001', 'A001', '2026-01-01')
INSERT INTO sa_t_mobile_data_main (oper_id, supcust_no, create_time) VALUES ('A002', 'A002', '2026-01-01')
INSERT INTO sa_t_mobile_data_main (oper_id, supcust_no, create_time) VALUES ('A003', 'A003', '2026-01-01')
INSERT INTO sa_t_mobile_data_main (oper_id, supcust_no, create_time) VALUES ('A004', 'A004', '2026-01-01')
GO

-- classes: A1 and A2 first level, four-digit second level; group A1 sees A101, A102, A201 (not A202)
INSERT INTO goods_cls (cls_id, cls_no, cls_name, icon_img_url, status, is_show_mall) VALUES ('A1', 'A1', N'甲蔬菜', 'cls/a1.png', '1', '1')
INSERT INTO goods_cls (cls_id, cls_no, cls_name, icon_img_url, status, is_show_mall) VALUES ('A2', 'A2', N'甲水果', 'cls/a2.png', '1', '1')
INSERT INTO goods_cls (cls_id, cls_no, cls_name, icon_img_url, status, is_show_mall) VALUES ('A3', 'A3', N'甲停用', 'cls/a3.png', '1', '0')
INSERT INTO goods_cls (cls_id, cls_no, cls_name, icon_img_url, status, is_show_mall) VALUES ('A101', 'A101', N'甲叶菜', 'cls/a101.png', '1', '1')
INSERT INTO goods_cls (cls_id, cls_no, cls_name, icon_img_url, status, is_show_mall) VALUES ('A102', 'A102', N'甲根茎', 'cls/a102.png', '1', '1')
INSERT INTO goods_cls (cls_id, cls_no, cls_name, icon_img_url, status, is_show_mall) VALUES ('A201', 'A201', N'甲苹果', 'cls/a201.png', '1', '1')
INSERT INTO goods_cls (cls_id, cls_no, cls_name, icon_img_url, status, is_show_mall) VALUES ('A202', 'A202', N'甲柑橘', 'cls/a202.png', '1', '1')
INSERT INTO yjh_t_bind_group_cls (SupCust_GroupNo, item_clsno) VALUES ('A1', 'A101')
INSERT INTO yjh_t_bind_group_cls (SupCust_GroupNo, item_clsno) VALUES ('A1', 'A102')
INSERT INTO yjh_t_bind_group_cls (SupCust_GroupNo, item_clsno) VALUES ('A1', 'A201')
GO

-- goods: A0001 leads the group A0006, A0007; themes A5 and A6
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, goods_size, product_area, unit_no, item_pack, sale_price, small_img_url, large_img_url, detail_img_url, themes, status, is_show_mall, group_type, group_main_item_no)
VALUES ('A0001', 'A0001', N'甲菠菜', 'A101', '6900000000011', N'500g', N'山东', N'斤', 1, 5.00, 'g/a1s.png', 'g/a1l.png', 'g/a1d1.png,g/a1d2.png,', 'A5,', '1', '1', '1', NULL)
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, goods_size, product_area, unit_no, item_pack, sale_price, small_img_url, large_img_url, detail_img_url, themes, status, is_show_mall, group_type, group_main_item_no)
VALUES ('A0002', 'A0002', N'甲生菜', 'A101', '6900000000028', N'500g', N'河北', N'斤', 1, 6.00, 'g/a2s.png', 'g/a2l.png', NULL, 'A5,A6,', '1', '1', '0', NULL)
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, goods_size, product_area, unit_no, item_pack, sale_price, small_img_url, large_img_url, detail_img_url, themes, status, is_show_mall, group_type, group_main_item_no)
VALUES ('A0003', 'A0003', N'甲土豆', 'A102', '6900000000035', N'1kg', NULL, 'KG', 10, 8.00, NULL, NULL, NULL, 'A6,', '1', '1', '0', NULL)
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, goods_size, product_area, unit_no, item_pack, sale_price, small_img_url, large_img_url, detail_img_url, themes, status, is_show_mall, group_type, group_main_item_no)
VALUES ('A0004', 'A0004', N'甲红富士', 'A201', '6900000000042', N'80#', N'陕西', N'箱', 1, 12.00, 'g/a4s.png', NULL, NULL, 'A6,', '1', '1', '0', NULL)
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, goods_size, product_area, unit_no, item_pack, sale_price, small_img_url, large_img_url, detail_img_url, themes, status, is_show_mall, group_type, group_main_item_no)
VALUES ('A0005', 'A0005', N'甲脐橙', 'A202', '6900000000059', N'70#', N'江西', N'箱', 1, 9.00, NULL, NULL, NULL, 'A5,', '1', '1', '0', NULL)
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, goods_size, product_area, unit_no, item_pack, sale_price, small_img_url, large_img_url, detail_img_url, themes, status, is_show_mall, group_type, group_main_item_no)
VALUES ('A0006', 'A0006', N'甲菠菜礼盒', 'A101', '6900000000066', N'2kg', N'山东', N'盒', 1, 30.00, NULL, NULL, NULL, NULL, '1', '1', '2', 'A0001')
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, goods_size, product_area, unit_no, item_pack, sale_price, small_img_url, large_img_url, detail_img_url, themes, status, is_show_mall, group_type, group_main_item_no)
VALUES ('A0007', 'A0007', N'甲菠菜小包', 'A101', '6900000000073', N'250g', N'山东', N'包', 1, 3.00, NULL, NULL, NULL, NULL, '1', '1', '2', 'A0001')
INSERT INTO goods (goods_id, goods_no, goods_name, cls_id, barcode, goods_size, product_area, unit_no, item_pack, sale_price, small_img_url, large_img_url, detail_img_url, themes, status, is_show_mall, group_type, group_main_item_no)
VALUES ('A0008', 'A0008', N'甲菠菜下架', 'A101', '6900000000080', N'500g', N'山东', N'斤', 1, 4.00, NULL, NULL, NULL, 'A5,', '0', '1', '0', NULL)
-- level prices (level 1 first); A001's own price of A0001; A002's zero price of A0002 does not count
INSERT INTO goods_std (goods_id, unit_no, prices, is_default) VALUES ('A0001', N'斤', '4.50,4.00,3.50', '1')
INSERT INTO goods_std (goods_id, unit_no, prices, is_default) VALUES ('A0002', N'斤', '5.80,5.50,5.20', '1')
INSERT INTO goods_std (goods_id, unit_no, prices, is_default) VALUES ('A0004', N'箱', '11.00,10.00', '1')
INSERT INTO bi_t_cust_price (cust_id, item_no, new_price) VALUES ('A001', 'A0001', 3.20)
INSERT INTO bi_t_cust_price (cust_id, item_no, new_price) VALUES ('A002', 'A0002', 0)
GO

-- favourites of A001; its two orders (recently bought: A0001, A0003, A0004)
INSERT INTO tr_collect (open_id, cus_no, goods_id, create_time) VALUES ('oA001', 'A001', 'A0002', '2026-02-01')
INSERT INTO tr_collect (open_id, cus_no, goods_id, create_time) VALUES ('oA001', 'A001', 'A0004', '2026-02-01')
INSERT INTO tr_order (ord_id, status, mc_id, qty, amount, create_time, cus_no, openid) VALUES ('AORD0001', '1', 1, 3, 20.40, '2026-03-01 10:00:00', 'A001', 'oA001')
INSERT INTO tr_order (ord_id, status, mc_id, qty, amount, create_time, cus_no, openid) VALUES ('AORD0002', '1', 1, 10, 80.00, '2026-03-05 10:00:00', 'A001', 'oA001')
INSERT INTO tr_order_item (ord_id, row_index, goods_id, qty, price, amount) VALUES ('AORD0001', 1, 'A0001', 2, 3.20, 6.40)
INSERT INTO tr_order_item (ord_id, row_index, goods_id, qty, price, amount) VALUES ('AORD0001', 2, 'A0004', 1, 14.00, 14.00)
INSERT INTO tr_order_item (ord_id, row_index, goods_id, qty, price, amount) VALUES ('AORD0002', 1, 'A0003', 10, 8.00, 80.00)
GO

-- receivables: A001 owes 200 + 250 (a settled sheet does not count), A002 owes 80
INSERT INTO rp_t_accout_payrec_flow (supcust_no, supcust_flag, trans_no, pay_type, sheet_amount, paid_amount, free_money, oper_date) VALUES ('A001', 'C', 'SO', 1, 300, 100, 0, '2026-03-01')
INSERT INTO rp_t_accout_payrec_flow (supcust_no, supcust_flag, trans_no, pay_type, sheet_amount, paid_amount, free_money, oper_date) VALUES ('A001', 'C', 'SO', 1, 500, 200, 50, '2026-03-02')
INSERT INTO rp_t_accout_payrec_flow (supcust_no, supcust_flag, trans_no, pay_type, sheet_amount, paid_amount, free_money, oper_date) VALUES ('A001', 'C', 'SO', 1, 100, 100, 0, '2026-03-03')
INSERT INTO rp_t_accout_payrec_flow (supcust_no, supcust_flag, trans_no, pay_type, sheet_amount, paid_amount, free_money, oper_date) VALUES ('A002', 'C', 'SO', 1, 80, 0, 0, '2026-03-04')
-- ledger of A001: a sale and a settlement in the last three months; an old one and an empty one left out
INSERT INTO rp_t_supcust_cash_flow (supcust_no, supcust_flag, oper_type, voucher_no, oper_date, old_money, new_money, oper_money, free_money) VALUES ('A001', 'C', 'I', 'ASO0001', dateadd(day, -3, getdate()), -100, -300, 200, 0)
INSERT INTO rp_t_supcust_cash_flow (supcust_no, supcust_flag, oper_type, voucher_no, oper_date, old_money, new_money, oper_money, free_money) VALUES ('A001', 'C', 'P', 'ARP0001', dateadd(day, -1, getdate()), -300, -100, 200, 0)
INSERT INTO rp_t_supcust_cash_flow (supcust_no, supcust_flag, oper_type, voucher_no, oper_date, old_money, new_money, oper_money, free_money) VALUES ('A001', 'C', 'I', 'ASO0000', dateadd(month, -5, getdate()), 0, -100, 100, 0)
INSERT INTO rp_t_supcust_cash_flow (supcust_no, supcust_flag, oper_type, voucher_no, oper_date, old_money, new_money, oper_money, free_money) VALUES ('A001', 'C', 'B', 'AQC0001', dateadd(day, -2, getdate()), -300, -300, 0, 0)
GO

-- recharge bonuses (is_stop '1' is in force): two running, one ended, one stopped
INSERT INTO pos_t_vip_pcash (start_cash, give_cash, start_date, end_date, is_stop) VALUES (9100, 91, dateadd(day, -10, getdate()), dateadd(day, 30, getdate()), '1')
INSERT INTO pos_t_vip_pcash (start_cash, give_cash, start_date, end_date, is_stop) VALUES (9200, 92, dateadd(day, -10, getdate()), dateadd(day, 30, getdate()), '1')
INSERT INTO pos_t_vip_pcash (start_cash, give_cash, start_date, end_date, is_stop) VALUES (9300, 93, dateadd(day, -40, getdate()), dateadd(day, -5, getdate()), '1')
INSERT INTO pos_t_vip_pcash (start_cash, give_cash, start_date, end_date, is_stop) VALUES (9400, 94, dateadd(day, -10, getdate()), dateadd(day, 30, getdate()), '0')
-- recharges of A001: two paid in the last six months; one unpaid and one older are left out
INSERT INTO tb_recharge_flow (flow_no, openid, cus_no, amount, give_amount, create_date, status, tran_type) VALUES ('AR0001', 'oA001', 'A001', 1000, 50, dateadd(day, -5, getdate()), '1', '1')
INSERT INTO tb_recharge_flow (flow_no, openid, cus_no, amount, give_amount, create_date, status, tran_type) VALUES ('AR0002', 'oA001', 'A001', 500, NULL, dateadd(day, -20, getdate()), '1', '1')
INSERT INTO tb_recharge_flow (flow_no, openid, cus_no, amount, give_amount, create_date, status, tran_type) VALUES ('AR0003', 'oA001', 'A001', 300, 0, dateadd(day, -2, getdate()), '0', '1')
INSERT INTO tb_recharge_flow (flow_no, openid, cus_no, amount, give_amount, create_date, status, tran_type) VALUES ('AR0004', 'oA001', 'A001', 200, 0, dateadd(month, -8, getdate()), '1', '1')
GO
