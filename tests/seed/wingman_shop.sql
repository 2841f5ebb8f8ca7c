-- Seed of WingmanShopTests (W10-W17, P1-P3): key prefix V. Dates are relative to the load time.

-- operators: V01 a supplier's buyer, V02 a shop's receiver, V03 a supplier coordinator (PrivoTro, MD5 password)
INSERT INTO sa_t_mobile_oper (oper_id, oper_name, oper_pwd, login_no, open_id, oper_auth, display_flag) VALUES
('V01', N'采购员小王', 'v01pass', 'V01', '', '1,2,3', '1'),
('V02', N'门店收货员', 'v02pass', 'V02', '', '4,5', '1'),
('V03', N'协调员老李', 'b910cc800132fa2ef86e8de95d1086ba', 'V03', '', '6', '1')
INSERT INTO sa_t_operator_i (oper_id, oper_name) VALUES ('V01', N'采购员小王'), ('V03', N'协调员老李')
INSERT INTO bi_t_supcust_info (supcust_no, supcust_flag, sup_name, sup_man, sup_addr) VALUES
('VS01', 'S', N'绿源蔬菜合作社', N'赵', N'城北路1号'), ('VS02', 'S', N'丰收肉禽公司', N'钱', N'城南路2号'),
('VC01', 'C', N'东城学校食堂', N'孙', N'东城街3号'), ('VC02', 'C', N'西城医院食堂', N'李', N'西城街4号'),
('VC09', 'C', N'南湖养老院', null, null), ('VC11', 'C', N'今日客户甲', null, null), ('VC12', 'C', N'昨日客户乙', null, null),
('VC13', 'C', N'上周客户丙', null, null), ('VC14', 'C', N'月前客户丁', null, null), ('VC15', 'C', N'年前客户戊', null, null)
INSERT INTO sa_t_mobile_data_main (oper_id, supcust_no, create_time) VALUES
('V01', 'VS01', getdate()), ('V02', 'VC02', dateadd(day, -1, getdate())), ('V02', 'VC01', getdate()), ('V03', 'VS01', getdate())
INSERT INTO bi_t_branch_info (branch_no, branch_name) VALUES ('VB1', N'东城配送点')
GO

-- classes and items (V01 supplies V0001-V0003)
INSERT INTO bi_t_item_cls (item_clsno, item_clsname) VALUES ('V1', N'时令蔬菜'), ('V101', N'叶菜'), ('V102', N'根茎'), ('V2', N'肉禽蛋'), ('V201', N'肉类')
INSERT INTO bi_t_item_info (item_no, item_subno, item_name, item_clsno, unit_no, item_size, barcode, price, base_price, sup_no, display_flag) VALUES
('V0001', 'V01-1', N'胶州大白菜', 'V101', 'kg', N'散装', 'V6900001', 2.5, 2, 'VS01', '1'),
('V0002', 'V01-2', N'小叶菠菜', 'V101', 'kg', N'散装', 'V6900002', 4, 3.5, 'VS01', '1'),
('V0003', 'V02-1', N'黑猪五花肉', 'V201', 'kg', N'冷鲜', 'V6900003', 26, 24, 'VS02', '1'),
('V0004', 'V02-2', N'散养土鸡蛋', 'V201', N'箱', N'30枚', 'V6900004', 120, 110, 'VS02', '1'),
('V0005', 'V01-3', N'黄心土豆', 'V102', 'kg', N'散装', 'V6900005', 3, 2.6, 'VS01', '1')
INSERT INTO bi_t_item_barcode (item_no, barcode) VALUES ('V0001', 'V6900001'), ('V0001', 'V6900011')
INSERT INTO bi_t_supcust_bind_item (supcust_no, bind_item) VALUES ('V01', 'V0001;V0002;V0003;')
INSERT INTO sa_t_report_price (item_no, item_name, oper_id, newprice, createDate, img_url1, memo, latitude, longitude) VALUES
('V0002', N'小叶菠菜', 'V01', 4.2, dateadd(day, -2, getdate()), 'a.jpg', N'早市', '36.07', '120.38'),
('V0002', N'小叶菠菜', 'V01', 4.6, dateadd(day, -1, getdate()), 'b.jpg', N'午市', '36.08', '120.39')
INSERT INTO print_template_child (id, flow_id, content) VALUES ('V-T1', 1, N'{sheet_no}'), ('V-T1', 2, N'{item_name} {qty}'), ('V-T2', 1, N'label')
GO

-- delivery notes of the shop's customers VC01/VC02 (VSS09: a customer V02 doesn't serve), two lines each
INSERT INTO sm_t_salesheet (sheet_no, branch_no, cust_no, voucher_no, oper_id, oper_date, approve_flag, approve_date, total_amount) VALUES
('VSS01', 'VB1', 'VC01', 'VV01', 'V02', getdate(), '1', getdate(), 24.5), ('VSS02', 'VB1', 'VC01', 'VV02', 'V02', getdate(), '1', getdate(), 24.5),
('VSS03', 'VB1', 'VC01', 'VV03', 'V02', getdate(), '1', getdate(), 24.5), ('VSS04', 'VB1', 'VC01', 'VV04', 'V02', getdate(), '1', getdate(), 24.5),
('VSS05', 'VB1', 'VC02', 'VV05', 'V02', getdate(), '1', getdate(), 24.5), ('VSS06', 'VB1', 'VC02', 'VV06', 'V02', dateadd(day, -1, getdate()), '1', getdate(), 24.5),
('VSS09', 'VB1', 'VC09', 'VV09', 'V02', getdate(), '1', getdate(), 24.5)
GO
INSERT INTO sm_t_salesheet_detail (sheet_no, sheet_sort, item_no, item_name, unit_no, barcode, sale_price, sale_qnty, sale_money, ret_qnty)
SELECT sheet_no, 1, 'V0001', N'胶州大白菜', 'kg', 'V6900001', 2.5, 5, 12.5, 0 FROM sm_t_salesheet WHERE sheet_no LIKE 'VSS0%'
INSERT INTO sm_t_salesheet_detail (sheet_no, sheet_sort, item_no, item_name, unit_no, barcode, sale_price, sale_qnty, sale_money, ret_qnty)
SELECT sheet_no, 2, 'V0002', N'小叶菠菜', 'kg', 'V6900002', 4, 3, 12, 0 FROM sm_t_salesheet WHERE sheet_no LIKE 'VSS0%'
GO

-- report sheets: customer VC1n bought 0, 1, 7, 35 and 370 days ago
INSERT INTO sm_t_salesheet (sheet_no, branch_no, cust_no, oper_id, oper_date, approve_flag, approve_date, total_amount) VALUES
('VSR11', 'VB1', 'VC11', 'V02', getdate(), '1', getdate(), 33),
('VSR12', 'VB1', 'VC12', 'V02', dateadd(day, -1, getdate()), '1', dateadd(day, -1, getdate()), 52),
('VSR13', 'VB1', 'VC13', 'V02', dateadd(day, -7, getdate()), '1', dateadd(day, -7, getdate()), 120),
('VSR14', 'VB1', 'VC14', 'V02', dateadd(day, -35, getdate()), '1', dateadd(day, -35, getdate()), 10),
('VSR15', 'VB1', 'VC15', 'V02', dateadd(day, -370, getdate()), '1', dateadd(day, -370, getdate()), 20)
INSERT INTO sm_t_salesheet_detail (sheet_no, sheet_sort, item_no, unit_no, sale_price, sale_qnty, sale_money) VALUES
('VSR11', 1, 'V0001', 'kg', 2.5, 10, 25), ('VSR11', 2, 'V0002', 'kg', 4, 2, 8), ('VSR12', 1, 'V0003', 'kg', 26, 2, 52),
('VSR13', 1, 'V0004', N'箱', 120, 1, 120), ('VSR14', 1, 'V0001', 'kg', 2.5, 4, 10), ('VSR15', 1, 'V0002', 'kg', 4, 5, 20)
INSERT INTO rp_t_accout_payrec_flow (supcust_no, supcust_flag, trans_no, pay_type, sheet_amount, paid_amount, free_money, oper_date) VALUES
('VC11', 'C', 'SO', 1, 33, 10, 0, getdate()), ('VC11', 'C', 'SO', 1, 20, 20, 0, dateadd(day, -1, getdate())),
('VS01', 'S', 'A', -1, 29, 9, 0, getdate()), ('VS02', 'S', 'A', -1, 72, 72, 0, getdate())
GO

-- purchase orders of VS01 (VPO0x, VQC01) and VS02, receipts, put-away, stock, processing, losses
INSERT INTO co_t_order_main (sheet_no, trans_no, sup_no, branch_no, oper_id, oper_date, total_amount, approve_flag, sale_way, ask_no) VALUES
('VPO01', 'P', 'VS01', 'VB1', 'V01', getdate(), 45, '1', '1', 'VA01'), ('VPO02', 'P', 'VS01', 'VB1', 'V01', dateadd(day, -1, getdate()), 20, '1', '2', 'VA02'),
('VPO03', 'P', 'VS01', 'VB1', 'V01', getdate(), 12, '0', '1', 'VA03'), ('VPO09', 'P', 'VS02', 'VB1', 'V01', getdate(), 78, '1', '1', 'VA09'),
('VQC01', 'P', 'VS01', 'VB1', 'V01', dateadd(day, -100, getdate()), 40, '1', '1', '')
INSERT INTO co_t_order_child (sheet_no, sheet_sort, item_no, unit_no, unit_factor, in_price, order_qnty, sub_amount, pick_barcode, batch_num) VALUES
('VPO01', 1, 'V0001', 'kg', 1, 2, 10, 20, 'V7000101', 'VPO01-001'), ('VPO01', 2, 'V0002', 'kg', 1, 2, 5, 10, 'V7000102', 'VPO01-002'),
('VPO01', 3, 'V0005', 'kg', 1, 2.5, 6, 15, 'V7000103', 'VPO01-003'), ('VPO02', 1, 'V0002', 'kg', 1, 4, 5, 20, null, null),
('VPO03', 1, 'V0001', 'kg', 1, 2, 6, 12, null, null), ('VPO09', 1, 'V0003', 'kg', 1, 26, 3, 78, null, null),
('VQC01', 1, 'V0001', 'kg', 1, 2, 12, 24, null, null), ('VQC01', 2, 'V0002', 'kg', 1, 4, 4, 16, null, null)
GO
INSERT INTO ic_t_inout_store_master (sheet_no, trans_no, supcust_no, branch_no, inout_amount, total_amount, approve_flag, oper_date) VALUES
('VIA01', 'A', 'VS01', 'VB1', 29, 29, '1', getdate()), ('VIA02', 'A', 'VS02', 'VB1', 72, 72, '1', getdate())
INSERT INTO ic_t_inout_store_detail (flow_id, sheet_no, item_no, unit_no, in_qty, valid_price, sub_amount, batch_num) VALUES
(1, 'VIA01', 'V0001', 'kg', 9.5, 2, 19, 'VPO01-001'), (2, 'VIA01', 'V0002', 'kg', 5, 2, 10, 'VPO01-002'),
(3, 'VIA01', 'V0005', 'kg', 4.5, 2.5, 11.25, 'VPO01-003'), (1, 'VIA02', 'V0003', 'kg', 3, 24, 72, 'VPO09-001')
INSERT INTO ic_t_put_shelf_main (sheet_no, in_sheet_no, branch_no, sup_no, oper_id, oper_date) VALUES
('VPS01', 'VIA01', 'VB1', 'VS01', 'V03', getdate()), ('VPS02', 'VIA01', 'VB1', 'VS01', 'V03', dateadd(day, -1, getdate())),
('VPS03', 'VIA02', 'VB1', 'VS02', 'V03', getdate())
INSERT INTO ic_t_put_shelf_detail (flow_id, sheet_no, item_no, unit_no, shelf_qty, location_no, batch_num) VALUES
(1, 'VPS01', 'V0001', 'kg', 9.5, 'A-01', 'VPO01-001'), (2, 'VPS01', 'V0002', 'kg', 5, 'A-02', 'VPO01-002'),
(1, 'VPS02', 'V0001', 'kg', 4, 'A-03', 'VPO01-001'), (1, 'VPS03', 'V0003', 'kg', 3, 'B-01', 'VPO09-001')
INSERT INTO ic_t_branch_stock (branch_no, item_no, stock_qty, cost_price) VALUES ('VB1', 'V0001', 100, 2), ('VB1', 'V0002', 50, 3.5), ('VB1', 'V0003', 20, 24)
INSERT INTO ot_processing (ph_sheet_no, pro_code, item_no, bis_type, need_qty, qty, oper_date) VALUES
('VPH01', 'V0005', 'V0005', 'PE', 8, 8, getdate()), ('VPH01', 'V0005', 'V0005', 'RM', 10, 10, getdate()),
('VPH01', 'V0005', 'V0005', 'OM', 12, 12, getdate()), ('VPH02', 'V0003', 'V0003', 'PE', 5, 4, getdate()),
('VPH02', 'V0003', 'V0003', 'OM', 5, 5, getdate())
INSERT INTO co_t_inout_loss_main (sheet_no, oper_date) VALUES ('VOL01', getdate()), ('VOL02', dateadd(day, -40, getdate()))
INSERT INTO co_t_inout_loss_detail (sheet_no, item_subno, item_name, unit_no, ayer_inventory, cg_suttle, cust_demand, cg_loss, day_inventory) VALUES
('VOL01', 'V01-1', N'胶州大白菜', 'kg', 5, 100, 90, 1.5, 13.5), ('VOL01', 'V01-2', N'小叶菠菜', 'kg', 2, 40, 38, 0.5, 3.5),
('VOL02', 'V01-1', N'胶州大白菜', 'kg', 1, 10, 10, 0, 1)
GO
