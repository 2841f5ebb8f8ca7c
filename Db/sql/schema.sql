-- The database that Api.dll reads and writes: the tables (only the columns the code uses), the views
-- v_customer and v_salesman, the function FUNC_GET_ITEM_SALE_PRICE, the procedures update_sale_barcode
-- and InOrderLoss, and the sheet-number counters. Batches are separated by GO.

-- ===================================================================== system

-- Sheet-number counters: sheet_value is the last number given out for the prefix sheet_id.
CREATE TABLE sys_t_sheet_no (
    sheet_id    varchar(10) NOT NULL PRIMARY KEY,
    sheet_value int NOT NULL DEFAULT 0
)
GO
CREATE TABLE sys_t_token (
    token       varchar(100) NOT NULL PRIMARY KEY,
    oper_id     varchar(50),
    oper_type   varchar(20),
    create_time datetime DEFAULT getdate()
)
GO
CREATE TABLE sys_menu_to_order (
    ord_id      varchar(30),
    sheet_no    varchar(30),
    cus_no      varchar(50),
    create_time datetime
)
GO
CREATE TABLE bi_sms_code (
    stype        varchar(10),
    moblie       varchar(50),
    sms_code     varchar(20),
    create_time  datetime,
    disable_time datetime
)
GO

-- ===================================================================== operators and logins

CREATE TABLE sa_t_mobile_oper (
    oper_id      varchar(50) NOT NULL PRIMARY KEY,
    oper_name    nvarchar(100),
    oper_pwd     varchar(100),
    login_no     varchar(50),
    open_id      varchar(100),
    oper_type    varchar(20),
    oper_auth    varchar(500),
    display_flag varchar(1)
)
GO
-- The customers/suppliers an operator works for.
CREATE TABLE sa_t_mobile_data_main (
    oper_id     varchar(50),
    supcust_no  varchar(50),
    create_time datetime DEFAULT getdate()
)
GO
CREATE TABLE sa_t_mobile_func (
    func_id   int NOT NULL PRIMARY KEY,
    func_name nvarchar(100)
)
GO
CREATE TABLE sa_t_oper_setup (
    oper_id varchar(50) NOT NULL PRIMARY KEY,
    bqSize  varchar(50)
)
GO
CREATE TABLE sa_t_operator_i (
    oper_id   varchar(50) NOT NULL PRIMARY KEY,
    oper_name nvarchar(100)
)
GO
-- Staff; salesmen log in through v_salesman.
CREATE TABLE bi_t_people_info (
    oper_id     varchar(50) NOT NULL PRIMARY KEY,
    oper_name   nvarchar(100),
    pwd         varchar(100),
    mobile      varchar(50),
    status      varchar(1),
    is_bind     varchar(1),
    openid      varchar(100),
    update_time datetime
)
GO

-- ===================================================================== customers, suppliers, branches

-- supcust_flag: 'C' customer, 'S' supplier (others, e.g. 'P', for factories).
CREATE TABLE bi_t_supcust_info (
    supcust_no    varchar(50) NOT NULL PRIMARY KEY,
    supcust_flag  varchar(1),
    sup_name      nvarchar(200),
    sup_man       nvarchar(100),
    sup_addr      nvarchar(200),
    sup_tel       varchar(50),
    mobile        varchar(50),
    cust_level    varchar(10),
    is_branch     varchar(1),
    supcust_group varchar(50),
    credit_amt    numeric(16, 4),
    sale_man      varchar(50),
    open_id       varchar(100),
    is_bind       varchar(1),
    sup_acct_back nvarchar(100),
    sup_acct_no   varchar(50),
    sup_tax_no    varchar(50),
    show_num      varchar(50),
    car_id        varchar(50),
    is_factory    varchar(1)
)
GO
CREATE TABLE bi_t_supcust_branch_rela (
    supcust_no   varchar(50),
    supcust_flag varchar(1),
    branch_no    varchar(20),
    display_flag varchar(1)
)
GO
-- bind_item: the item numbers a supplier supplies, each followed by ';'.
CREATE TABLE bi_t_supcust_bind_item (
    supcust_no varchar(50) NOT NULL PRIMARY KEY,
    bind_item  varchar(max)
)
GO
CREATE TABLE bi_t_supcust_car (
    car_id    varchar(50) NOT NULL PRIMARY KEY,
    car_type  nvarchar(50),
    car_name  nvarchar(100),
    car_phone varchar(50)
)
GO
CREATE TABLE bi_t_branch_info (
    branch_no   varchar(20) NOT NULL PRIMARY KEY,
    branch_name nvarchar(100),
    branch_man  nvarchar(50)
)
GO
-- Customers registered by salesmen (status '0' waiting, '1' in use, '2' refused).
CREATE TABLE tb_customer (
    cus_no          varchar(50) NOT NULL PRIMARY KEY,
    cus_pwd         varchar(100),
    cus_level       varchar(10),
    cus_start_date  datetime,
    cus_end_date    datetime,
    cus_name        nvarchar(200),
    cus_tel         varchar(50),
    mobile          varchar(50),
    cus_sex         varchar(10),
    cus_idcard      varchar(20),
    cus_area        nvarchar(100),
    contact_address nvarchar(200),
    detail_address  nvarchar(200),
    cus_email       varchar(100),
    remark          nvarchar(500),
    settle_type     varchar(10),
    salesman_id     varchar(50),
    status          varchar(1),
    img_url         nvarchar(1000),
    create_time     datetime,
    msg_hand        varchar(1)
)
GO
CREATE TABLE tb_company (
    cus_no        varchar(50) NOT NULL PRIMARY KEY,
    bank_user     nvarchar(100),
    bank_name     nvarchar(100),
    bank_no       varchar(50),
    tax_code      varchar(50),
    invoice_title nvarchar(200),
    create_time   datetime
)
GO
CREATE TABLE tr_address (
    ads_id      int NOT NULL PRIMARY KEY,
    cus_no      varchar(50),
    company     nvarchar(200),
    sname       nvarchar(100),
    mobile      varchar(50),
    address     nvarchar(500),
    is_default  varchar(1),
    create_time datetime
)
GO
CREATE TABLE wx_user (
    cus_id     int NOT NULL PRIMARY KEY,
    openid     varchar(100),
    nickname   nvarchar(100),
    headimgurl nvarchar(500)
)
GO

-- ===================================================================== items and goods

CREATE TABLE bi_t_item_cls (
    item_clsno   varchar(20) NOT NULL PRIMARY KEY,
    item_clsname nvarchar(100)
)
GO
CREATE TABLE bi_t_item_info (
    item_no      varchar(50) NOT NULL PRIMARY KEY,
    item_subno   varchar(50),
    item_name    nvarchar(200),
    item_clsno   varchar(20),
    unit_no      nvarchar(20),
    item_size    nvarchar(100),
    barcode      varchar(50),
    price        numeric(16, 4),
    base_price   numeric(16, 4),
    sup_no       varchar(50),
    display_flag varchar(1),
    is_show_mall varchar(1)
)
GO
CREATE TABLE bi_t_item_barcode (
    item_no varchar(50),
    barcode varchar(50)
)
GO
-- The goods a customer may buy (when the customer has any, only those are shown).
CREATE TABLE bi_t_cust_item (
    cust_no      varchar(50),
    item_no      varchar(50),
    display_flag varchar(1)
)
GO
-- A customer's own price of an item.
CREATE TABLE bi_t_cust_price (
    cust_id   varchar(50),
    item_no   varchar(50),
    new_price numeric(16, 4)
)
GO
-- The item classes a customer group may see.
CREATE TABLE yjh_t_bind_group_cls (
    SupCust_GroupNo varchar(50),
    item_clsno      varchar(20)
)
GO
-- Goods of the online shop (goods_id = item_no).
CREATE TABLE goods (
    goods_id           varchar(50) NOT NULL PRIMARY KEY,
    goods_no           varchar(50),
    goods_name         nvarchar(200),
    cls_id             varchar(20),
    barcode            varchar(50),
    goods_size         nvarchar(100),
    product_area       nvarchar(100),
    unit_no            nvarchar(20),
    item_pack          numeric(16, 4),
    sale_price         numeric(16, 4),
    small_img_url      nvarchar(500),
    large_img_url      nvarchar(500),
    detail_img_url     nvarchar(2000),
    themes             varchar(200),
    status             varchar(1),
    is_show_mall       varchar(1),
    group_type         varchar(1),
    group_main_item_no varchar(50)
)
GO
-- prices: the price of each customer level, comma separated, level 1 first.
CREATE TABLE goods_std (
    goods_id   varchar(50),
    unit_no    nvarchar(20),
    prices     varchar(200),
    is_default varchar(1)
)
GO
CREATE TABLE goods_cls (
    cls_id       varchar(20) NOT NULL PRIMARY KEY,
    cls_no       varchar(20),
    cls_name     nvarchar(100),
    icon_img_url nvarchar(500),
    status       varchar(1),
    is_show_mall varchar(1)
)
GO
CREATE TABLE tr_collect (
    open_id     varchar(100),
    cus_no      varchar(50),
    goods_id    varchar(50),
    create_time datetime
)
GO
CREATE TABLE ad (
    ad_id      varchar(50) NOT NULL PRIMARY KEY,
    ad_name    nvarchar(200),
    ad_text    nvarchar(2000),
    ad_type    varchar(10),
    title_img  nvarchar(500),
    detail_img nvarchar(2000),
    goods_ids  varchar(2000),
    status     varchar(1)
)
GO
CREATE TABLE advice (
    av_id    varchar(30) NOT NULL PRIMARY KEY,
    mc_id    int,
    openid   varchar(100),
    use_ask  nvarchar(2000),
    ask_date datetime
)
GO

-- ===================================================================== shop settings

CREATE TABLE merchant (
    mc_id      int NOT NULL PRIMARY KEY,
    mc_name    nvarchar(200),
    wx_appid   varchar(100),
    wx_secret  varchar(100),
    wx_mcid    varchar(100),
    wx_paykey  varchar(100)
)
GO
CREATE TABLE merchant_config (
    mc_id  int NOT NULL,
    ckey   varchar(50) NOT NULL,
    cvalue nvarchar(1000),
    PRIMARY KEY (mc_id, ckey)
)
GO
CREATE TABLE message_pars (
    merid       int,
    message_id  int,
    template_id varchar(100),
    title       nvarchar(200)
)
GO
CREATE TABLE print_template_child (
    id      varchar(50),
    flow_id int,
    content nvarchar(max)
)
GO

-- ===================================================================== cart, orders, recharge

CREATE TABLE tr_shopcart (
    shopcart_id int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    mc_id       int,
    open_id     varchar(100),
    row_index   int,
    goods_id    varchar(50),
    unit_no     nvarchar(20),
    price       numeric(16, 4),
    qty         numeric(16, 4),
    amount      numeric(16, 4),
    remark      nvarchar(500),
    trans_no    int,
    create_time datetime
)
GO
CREATE TABLE tr_order (
    ord_id            varchar(30) NOT NULL PRIMARY KEY,
    status            varchar(1),
    mc_id             int,
    qty               numeric(16, 4),
    amount            numeric(16, 4),
    enable_qty        numeric(16, 4),
    enable_amount     numeric(16, 4),
    create_time       datetime,
    company           nvarchar(200),
    sname             nvarchar(100),
    mobile            varchar(50),
    address           nvarchar(500),
    openid            varchar(100),
    msg_hand          varchar(1),
    send_status       varchar(1),
    pay_type          varchar(1),
    build_status      varchar(1),
    cus_id            varchar(50),
    card_pay          numeric(16, 4),
    flow_no           varchar(50),
    distribution_type varchar(1),
    open_type         varchar(1),
    discount_amt      numeric(16, 4),
    take_fee          numeric(16, 4),
    cus_remark        nvarchar(500),
    wm_fee_bag        numeric(16, 4),
    refund_amt        numeric(16, 4),
    pay_weixin        numeric(16, 4),
    reach_time        varchar(30),
    cus_no            varchar(50),
    salesman_id       varchar(50),
    branch_no         varchar(20),
    is_refund         varchar(1),
    origin_sheet_no   varchar(50),
    img_urls          nvarchar(2000),
    to_the_code       varchar(10),
    check_oper_id     varchar(50),
    sheet_no          varchar(50)
)
GO
CREATE TABLE tr_order_item (
    ord_id         varchar(30),
    row_index      int,
    goods_id       varchar(50),
    qty            numeric(16, 4),
    price          numeric(16, 4),
    amount         numeric(16, 4),
    enable         varchar(1),
    remark         nvarchar(500),
    SO_detail_uuid varchar(50)
)
GO
-- Discount campaigns (dis_type '1' amount off, '2' first order).
CREATE TABLE tb_discount (
    status        varchar(1),
    dis_type      varchar(1),
    condition_amt numeric(16, 4),
    dis_amt       numeric(16, 4),
    start_time    datetime,
    end_time      datetime
)
GO
-- Recharge bonuses: give_cash for a recharge of at least start_cash.
CREATE TABLE pos_t_vip_pcash (
    start_cash numeric(16, 4),
    give_cash  numeric(16, 4),
    start_date datetime,
    end_date   datetime,
    is_stop    varchar(1)
)
GO
CREATE TABLE tb_recharge_flow (
    flow_no     varchar(30) NOT NULL PRIMARY KEY,
    openid      varchar(100),
    cus_no      varchar(50),
    amount      numeric(16, 4),
    give_amount numeric(16, 4),
    create_date datetime,
    status      varchar(1),
    tran_type   varchar(1)
)
GO

-- ===================================================================== recipes and menu bookings

CREATE TABLE bi_t_formula_main (
    formula_no        varchar(20) NOT NULL PRIMARY KEY,
    formula_name      nvarchar(200),
    price             numeric(16, 4),
    display_flag      varchar(1),
    formula_type      nvarchar(50),
    formula_pro       nvarchar(1000),
    parent_formula_no varchar(20),
    is_private        varchar(1),
    supcust_no        varchar(50),
    oper_id           varchar(50),
    oper_date         datetime
)
GO
CREATE TABLE bi_t_formula_detail (
    formula_no  varchar(20),
    flow_id     int,
    item_no     varchar(50),
    qty         numeric(16, 4),
    unit_no     nvarchar(20),
    price       numeric(16, 4),
    unit_factor numeric(16, 4)
)
GO
CREATE TABLE co_t_menu_order_main (
    sheet_no     varchar(30) NOT NULL PRIMARY KEY,
    supcust_no   varchar(50),
    display_flag varchar(1),
    use_date1    datetime,
    use_date2    datetime,
    oper_id      varchar(50),
    oper_date    datetime
)
GO
CREATE TABLE co_t_menu_order_detail (
    sheet_no   varchar(30),
    flow_id    int,
    formula_no varchar(20),
    qty        numeric(16, 4),
    menu_type  nvarchar(50),
    use_type   nvarchar(50)
)
GO

-- ===================================================================== purchase and sale orders

-- trans_no: 'S' sale order, 'P' purchase order, 'Y' pre-order.
CREATE TABLE co_t_order_main (
    sheet_no      varchar(30) NOT NULL PRIMARY KEY,
    p_sheet_no    varchar(30),
    ph_sheet_no   varchar(30),
    trans_no      varchar(1),
    sup_no        varchar(50),
    branch_no     varchar(20),
    order_man     nvarchar(50),
    oper_id       varchar(50),
    oper_date     datetime,
    valid_date    datetime,
    total_amount  numeric(16, 4),
    paid_amount   numeric(16, 4),
    co_sheetno    varchar(30),
    order_status  varchar(1),
    approve_flag  varchar(1),
    approve_man   varchar(50),
    approve_date  datetime,
    agree_inhand  varchar(50),
    coin_code     varchar(10),
    sale_way      varchar(10),
    memo          nvarchar(500),
    other1        nvarchar(100),
    other2        nvarchar(100),
    cm_branch     varchar(20),
    num1          numeric(16, 4),
    num2          numeric(16, 4),
    num3          numeric(16, 4),
    update_time   datetime,
    ask_no        varchar(30),
    is_gen_pc     varchar(1),
    is_change     varchar(1),
    work_man      nvarchar(50),
    sname         nvarchar(100),
    mobile        varchar(50),
    address       nvarchar(500)
)
GO
CREATE TABLE co_t_order_child (
    flow_id      int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    sheet_no     varchar(30),
    sheet_sort   int,
    item_no      varchar(50),
    unit_no      nvarchar(20),
    unit_factor  numeric(16, 4),
    in_price     numeric(16, 4),
    order_qnty   numeric(16, 4),
    real_qty     numeric(16, 4),
    sub_amount   numeric(16, 4),
    tax_rate     numeric(16, 4),
    pay_percent  numeric(16, 4),
    discount     numeric(16, 4),
    out_qty      numeric(16, 4),
    packqty      numeric(16, 4),
    sgqty        numeric(16, 4),
    month_sale   numeric(16, 4),
    other1       nvarchar(100),
    other2       nvarchar(100),
    other3       nvarchar(100),
    num1         numeric(16, 4),
    num2         numeric(16, 4),
    num3         numeric(16, 4),
    voucher_no   varchar(30),
    ordmemo      nvarchar(500),
    barcode      varchar(50),
    scan_flag    varchar(1),
    pick_barcode varchar(50),
    batch_num    varchar(50)
)
GO
-- Purchase plan (ph_sheet_no: the plan; the latest plan is the current one).
CREATE TABLE co_t_cg_order_detail (
    flow_id     int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    ph_sheet_no varchar(30),
    sup_no      varchar(50),
    item_no     varchar(50),
    item_name   nvarchar(200),
    unit_no     nvarchar(20),
    price       numeric(16, 4),
    cg_qty      numeric(16, 4),
    is_append   varchar(1),
    create_time datetime
)
GO
-- Suppliers' quotes for plan items, and pre-purchase lines (ph_sheet_no empty).
CREATE TABLE co_t_cg_order_app_detail (
    flow_id          bigint IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    ph_sheet_no      varchar(30),
    sup_no           varchar(50),
    sup_name         nvarchar(200),
    item_no          varchar(50),
    item_name        nvarchar(200),
    unit_no          nvarchar(20),
    unit_factor      numeric(16, 4),
    price            numeric(16, 4),
    order_qnty       numeric(16, 4),
    cg_qty           numeric(16, 4),
    detail_item_size nvarchar(100),
    create_time      datetime
)
GO
CREATE TABLE co_t_temp_order (
    id          int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    item_no     varchar(50),
    item_size   nvarchar(100),
    sup_no      varchar(50),
    qty         numeric(16, 4),
    price       numeric(16, 4),
    amount      numeric(16, 4),
    unit_no     nvarchar(20),
    unit_factor numeric(16, 4),
    box_qnty    numeric(16, 4),
    box_pi      numeric(16, 4),
    box_weight  numeric(16, 4),
    oper_id     varchar(50),
    create_time datetime,
    state       int
)
GO
CREATE TABLE co_t_price_order_child (
    sheet_no   varchar(30),
    item_no    varchar(50),
    unit_no    nvarchar(20),
    sheet_sort int,
    price      numeric(16, 4)
)
GO
-- Distribution batches.
CREATE TABLE ic_t_pspc_main (
    sheet_no  varchar(30) NOT NULL PRIMARY KEY,
    oper_date datetime
)
GO

-- ===================================================================== picking and weighing

-- Weighing (picking) tasks: one a sale-order line, found by its pick barcode.
CREATE TABLE ot_weighing_task (
    flow_id        int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    barcode        varchar(50),
    rec_code       varchar(50),
    bc_no          varchar(30),
    item_no        varchar(50),
    unit_no        nvarchar(20),
    order_unit     nvarchar(20),
    bala_flag      varchar(1),
    need_qty       numeric(16, 4),
    sup_no         varchar(50),
    req_sheet_no   varchar(30),
    req_sheet_sort int,
    batch_num      varchar(50),
    create_time    datetime DEFAULT getdate()
)
GO
CREATE TABLE ot_weighing_task_bak (
    uuid     varchar(50),
    need_qty numeric(16, 4)
)
GO
CREATE TABLE fl_relation_detail (
    flow_uuid   varchar(50),
    detail_uuid varchar(50)
)
GO
-- Weighing records.
CREATE TABLE ot_weighing (
    flow_id        int NOT NULL PRIMARY KEY,
    task_flow_id   numeric(18, 0),
    rec_code       varchar(50),
    bc_no          varchar(30),
    item_no        varchar(50),
    item_name      nvarchar(200),
    unit_no        nvarchar(20),
    order_unit     nvarchar(20),
    bala_flag      varchar(1),
    need_qty       numeric(16, 4),
    qty            numeric(16, 4),
    weight         numeric(16, 4),
    sup_no         varchar(50),
    jh             varchar(50),
    group_no       varchar(50),
    group_index    int,
    req_sheet_no   varchar(30),
    req_sheet_sort int,
    pick_rate      numeric(16, 4),
    batch_num      varchar(50),
    oper_id        varchar(50),
    oper_date      datetime,
    create_time    datetime
)
GO
CREATE TABLE ot_processing (
    ph_sheet_no varchar(30),
    pro_code    varchar(50),
    item_no     varchar(50),
    bis_type    varchar(10),
    need_qty    numeric(16, 4),
    qty         numeric(16, 4),
    oper_date   datetime
)
GO

-- ===================================================================== stock, receipts, put-away

-- trans_no: 'A' purchase receipt, 'D' customer return, ...
CREATE TABLE ic_t_inout_store_master (
    sheet_no     varchar(30) NOT NULL PRIMARY KEY,
    trans_no     varchar(2),
    supcust_no   varchar(50),
    branch_no    varchar(20),
    inout_amount numeric(16, 4),
    total_amount numeric(16, 4),
    approve_flag varchar(1),
    approve_man  varchar(50),
    deal_man     varchar(50),
    oper_date    datetime
)
GO
CREATE TABLE ic_t_inout_store_detail (
    flow_id     int,
    sheet_no    varchar(30),
    item_no     varchar(50),
    unit_no     nvarchar(20),
    in_qty      numeric(16, 4),
    valid_price numeric(16, 4),
    sub_amount  numeric(16, 4),
    batch_num   varchar(50)
)
GO
CREATE TABLE ic_t_branch_stock (
    branch_no  varchar(20),
    item_no    varchar(50),
    stock_qty  numeric(16, 4),
    cost_price numeric(16, 4)
)
GO
CREATE TABLE ic_t_batch_info (
    batch_no     varchar(50),
    produce_date datetime,
    valid_date   datetime,
    img_url1     nvarchar(500),
    factory_no   varchar(50)
)
GO
CREATE TABLE ic_t_put_shelf_main (
    sheet_no    varchar(30) NOT NULL PRIMARY KEY,
    in_sheet_no varchar(30),
    branch_no   varchar(20),
    sup_no      varchar(50),
    oper_id     varchar(50),
    oper_date   datetime
)
GO
CREATE TABLE ic_t_put_shelf_detail (
    flow_id     int,
    sheet_no    varchar(30),
    item_no     varchar(50),
    unit_no     nvarchar(20),
    shelf_qty   numeric(16, 4),
    location_no varchar(50),
    batch_num   varchar(50)
)
GO
CREATE TABLE co_t_inout_loss_main (
    sheet_no  varchar(30) NOT NULL PRIMARY KEY,
    oper_date datetime
)
GO
CREATE TABLE co_t_inout_loss_detail (
    sheet_no                 varchar(30),
    item_subno               varchar(50),
    item_name                nvarchar(200),
    unit_no                  nvarchar(20),
    ayer_inventory           numeric(16, 4),
    cg_goods_back            numeric(16, 4),
    cg_number_packages       numeric(16, 4),
    cg_tare                  numeric(16, 4),
    cg_suttle                numeric(16, 4),
    replenishment_quantity   numeric(16, 4),
    major_acquisition        numeric(16, 4),
    cust_demand              numeric(16, 4),
    cg_loss                  numeric(16, 4),
    distribution_differences numeric(16, 4),
    day_inventory            numeric(16, 4),
    primary_loss             numeric(16, 4),
    other                    nvarchar(500)
)
GO
CREATE TABLE co_t_store_accept_diff (
    flow_id   int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    branch_no varchar(20),
    sup_no    varchar(50),
    sheet_no  varchar(30),
    item_no   varchar(50),
    barcode   varchar(50),
    out_qty   numeric(16, 4),
    real_qty  numeric(16, 4),
    diff_qty  numeric(16, 4),
    img_url   nvarchar(500)
)
GO

-- ===================================================================== quality and vouchers

CREATE TABLE ot_qc_flow (
    flow_id   int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    trans_no  varchar(30),
    item_no   varchar(50),
    barcode   varchar(50),
    item_name nvarchar(200),
    ex_reason nvarchar(500),
    img_url   nvarchar(500),
    status    varchar(1),
    oper_id   varchar(50),
    oper_date datetime
)
GO
CREATE TABLE ot_qc_flow_detail (
    flow_id     int,
    cg_qty      numeric(16, 4),
    qc_unit     nvarchar(20),
    qc_qty      numeric(16, 4),
    qc_rate     numeric(16, 4),
    error_qty   numeric(16, 4),
    error_rate  numeric(16, 4),
    sugar_rate  numeric(16, 4),
    pest_qty    numeric(16, 4),
    pest_rate   numeric(16, 4),
    mildew_qty  numeric(16, 4),
    mildew_rate numeric(16, 4),
    press_qty   numeric(16, 4),
    press_rate  numeric(16, 4),
    bad_qty     numeric(16, 4),
    bad_rate    numeric(16, 4)
)
GO
CREATE TABLE ic_t_check_mass (
    flow_id     int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    sheet_no    varchar(30),
    item_no     varchar(50),
    mark        nvarchar(500),
    img_url1    nvarchar(500),
    img_url2    nvarchar(500),
    img_url3    nvarchar(500),
    create_time datetime,
    oper_id     varchar(50)
)
GO
CREATE TABLE ic_t_check_mass_detail (
    flow_id          int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    sheet_no         varchar(30),
    item_no          varchar(50),
    cg_qty           numeric(16, 4),
    unit_no          nvarchar(20),
    check_qty        numeric(16, 4),
    check_rate       numeric(16, 4),
    unqualified_qty  numeric(16, 4),
    unqualified_rate numeric(16, 4),
    content1_rate    numeric(16, 4),
    content2_rate    numeric(16, 4),
    content3_rate    numeric(16, 4),
    query1_qty       numeric(16, 4),
    query1_rate      numeric(16, 4),
    query2_qty       numeric(16, 4),
    query2_rate      numeric(16, 4),
    query3_qty       numeric(16, 4),
    query3_rate      numeric(16, 4),
    query4_qty       numeric(16, 4),
    query4_rate      numeric(16, 4),
    img_url1         nvarchar(500),
    img_url2         nvarchar(500),
    img_url3         nvarchar(500),
    create_time      datetime,
    oper_id          varchar(50)
)
GO
-- Certificates of an item on a purchase order, and suppliers' statements.
CREATE TABLE ot_safe_account_flow (
    flow_id           numeric(18, 0) NOT NULL PRIMARY KEY,
    sheet_no          varchar(30),
    supcust_no        varchar(50),
    item_no           varchar(50),
    voucher_url1      nvarchar(500),
    voucher_url1_date datetime,
    voucher_url2      nvarchar(500),
    voucher_url2_date datetime,
    voucher_url3      nvarchar(500),
    voucher_url4      nvarchar(500),
    voucher_url5      nvarchar(500),
    voucher_url6      nvarchar(500),
    voucher_url7      nvarchar(500),
    voucher_url8      nvarchar(500),
    voucher_url9      nvarchar(500),
    voucher_url10     nvarchar(500),
    voucher_no        varchar(50),
    ms_other          nvarchar(500),
    oper_id           varchar(50),
    oper_date         datetime
)
GO
-- Licences of suppliers and factories.
CREATE TABLE ot_safe_account_std (
    flow_id      int,
    supcust_no   varchar(50),
    oper_date    datetime,
    voucher_url1 nvarchar(500),
    voucher_url2 nvarchar(500),
    voucher_url3 nvarchar(500),
    voucher_url4 nvarchar(500),
    voucher_url5 nvarchar(500)
)
GO
CREATE TABLE sa_t_report_price (
    Id         int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    item_no    varchar(50),
    item_name  nvarchar(200),
    oper_id    varchar(50),
    newprice   numeric(16, 4),
    createDate datetime,
    img_url1   nvarchar(500),
    img_url2   nvarchar(500),
    img_url3   nvarchar(500),
    memo       nvarchar(500),
    latitude   varchar(50),
    longitude  varchar(50)
)
GO

-- ===================================================================== sale sheets (delivery notes)

CREATE TABLE sm_t_salesheet (
    sheet_no     varchar(30) NOT NULL PRIMARY KEY,
    branch_no    varchar(20),
    cust_no      varchar(50),
    voucher_no   varchar(30),
    oper_id      varchar(50),
    oper_date    datetime,
    bus_date     datetime,
    approve_flag varchar(1),
    approve_date datetime,
    total_amount numeric(16, 4),
    real_amount  numeric(16, 4),
    num1         numeric(16, 4),
    num2         numeric(16, 4),
    num3         numeric(16, 4),
    is_sign_for  varchar(1)
)
GO
CREATE TABLE sm_t_salesheet_detail (
    flow_id    int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    sheet_no   varchar(30),
    sheet_sort int,
    uuid       varchar(50),
    item_no    varchar(50),
    item_name  nvarchar(200),
    unit_no    nvarchar(20),
    barcode    varchar(50),
    batch_num  varchar(50),
    sale_price numeric(16, 4),
    real_price numeric(16, 4),
    sale_qnty  numeric(16, 4),
    sale_money numeric(16, 4),
    ret_qnty   numeric(16, 4),
    voucher_no varchar(30),
    other1     nvarchar(100),
    other2     nvarchar(100),
    other3     nvarchar(100),
    other4     nvarchar(100),
    other5     nvarchar(500),
    inner_desc nvarchar(500),
    num1       numeric(16, 4),
    num2       numeric(16, 4),
    num3       numeric(16, 4),
    num4       numeric(16, 4)
)
GO
-- Sign-offs of sale sheets.
CREATE TABLE sm_t_salesheet_receive (
    flow_id   int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    sheet_no  varchar(30),
    cust_no   varchar(50),
    open_id   varchar(100),
    oper_id   varchar(50),
    oper_date datetime,
    remark    nvarchar(500)
)
GO
-- Received quantities of sale sheets.
CREATE TABLE sm_t_salesheet_recpay_main (
    sheet_no     varchar(30),
    voucher_no   varchar(30),
    branch_no    varchar(20),
    cust_no      varchar(50),
    oper_id      varchar(50),
    oper_date    datetime,
    memo         nvarchar(500),
    approve_man  varchar(50),
    approve_flag varchar(1),
    num1         numeric(16, 4),
    num2         numeric(16, 4),
    num3         numeric(16, 4),
    create_time  datetime,
    update_time  datetime
)
GO
CREATE TABLE sm_t_salesheet_recpay_detail (
    flow_id      numeric(18, 0) NOT NULL PRIMARY KEY,
    sheet_no     varchar(30),
    sheet_sort   int,
    voucher_no   varchar(30),
    task_flow_id numeric(18, 0),
    item_no      varchar(50),
    real_qnty    numeric(16, 4),
    batch_num    varchar(50),
    other1       nvarchar(100),
    other2       nvarchar(100),
    other3       nvarchar(100),
    other4       nvarchar(100),
    num1         numeric(16, 4),
    num2         numeric(16, 4),
    num3         numeric(16, 4),
    num4         numeric(16, 4)
)
GO
CREATE TABLE sm_t_salesheet_recpay_img (
    id       int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    sheet_no varchar(30),
    img_url  nvarchar(500)
)
GO

-- ===================================================================== accounts

-- Receivables and payables: pay_type 1 or -1 signs each amount.
CREATE TABLE rp_t_accout_payrec_flow (
    supcust_no   varchar(50),
    supcust_flag varchar(1),
    trans_no     varchar(2),
    pay_type     int,
    sheet_amount numeric(16, 4),
    paid_amount  numeric(16, 4),
    free_money   numeric(16, 4),
    oper_date    datetime
)
GO
CREATE TABLE rp_t_supcust_cash_flow (
    supcust_no   varchar(50),
    supcust_flag varchar(1),
    oper_type    varchar(2),
    voucher_no   varchar(30),
    oper_date    datetime,
    old_money    numeric(16, 4),
    new_money    numeric(16, 4),
    oper_money   numeric(16, 4),
    free_money   numeric(16, 4)
)
GO
-- Customer fee/recharge sheets (HM numbers).
CREATE TABLE rp_t_supcust_fy_master (
    sheet_no     varchar(30) NOT NULL PRIMARY KEY,
    supcust_no   varchar(50),
    supcust_flag varchar(1),
    pay_type     varchar(1),
    pay_date     datetime,
    old_no       varchar(50),
    oper_id      varchar(50),
    oper_date    datetime,
    approve_flag varchar(1),
    approve_man  varchar(50),
    approve_date datetime,
    is_payed     varchar(1),
    sale_man     varchar(50),
    branch_no    varchar(20),
    cm_branch    varchar(20),
    other1       nvarchar(200),
    other2       nvarchar(200),
    other3       nvarchar(200),
    num1         numeric(16, 4),
    num2         numeric(16, 4),
    num3         numeric(16, 4),
    total_amount numeric(16, 4),
    paid_amount  numeric(16, 4),
    pay_way      varchar(20),
    pay_name     nvarchar(100)
)
GO
CREATE TABLE rp_t_supcust_fy_detail (
    flow_id  int NOT NULL PRIMARY KEY,
    sheet_no varchar(30),
    kk_cash  numeric(16, 4),
    other1   nvarchar(200),
    other2   nvarchar(200),
    other3   nvarchar(200),
    num1     numeric(16, 4),
    num2     numeric(16, 4),
    num3     numeric(16, 4)
)
GO

-- ===================================================================== views

-- v_customer: the shop's customers. ERP customers (bi_t_supcust_info, flag 'C') with their
-- registration (tb_customer) and login (sa_t_mobile_oper, oper_id = customer number), plus the
-- customers salesmen registered that the ERP does not hold yet.
CREATE VIEW v_customer AS
select s.supcust_no                               as cus_no,
       s.sup_name                                 as cus_name,
       isnull(o.oper_pwd, t.cus_pwd)              as cus_pwd,
       s.is_bind                                  as is_bind,
       s.open_id                                  as open_id,
       isnull(t.status, '1')                      as status,
       s.cust_level                               as cus_level,
       s.is_branch                                as is_branch,
       s.supcust_group                            as supcust_group,
       isnull(s.mobile, t.mobile)                 as mobile,
       isnull(t.salesman_id, s.sale_man)          as salesman_id,
       o.login_no                                 as login_no,
       t.cus_start_date                           as start_date,
       t.cus_end_date                             as end_date,
       t.create_time                              as create_time,
       t.cus_idcard                               as cus_idcard,
       t.cus_area                                 as cus_area,
       isnull(t.contact_address, s.sup_addr)      as contact_address,
       isnull(t.detail_address, s.sup_addr)       as detail_address
from bi_t_supcust_info s
         left join tb_customer t on t.cus_no = s.supcust_no
         left join sa_t_mobile_oper o on o.oper_id = s.supcust_no
where s.supcust_flag = 'C'
union all
select t.cus_no, t.cus_name, t.cus_pwd, '0', null, t.status, t.cus_level, '0', null, t.mobile,
       t.salesman_id, null, t.cus_start_date, t.cus_end_date, t.create_time, t.cus_idcard, t.cus_area,
       t.contact_address, t.detail_address
from tb_customer t
where not exists(select 1 from bi_t_supcust_info s where s.supcust_no = t.cus_no and s.supcust_flag = 'C')
GO
-- v_salesman: salesmen (bi_t_people_info) as their login reads them.
CREATE VIEW v_salesman AS
select p.oper_id   as salesman_id,
       p.oper_name as salesman_name,
       p.pwd       as salesman_pwd,
       p.is_bind   as is_bind,
       p.status    as status,
       p.openid    as wx_openid,
       p.mobile    as mobile
from bi_t_people_info p
GO

-- ===================================================================== function

-- FUNC_GET_ITEM_SALE_PRICE(customer, goods): the customer's price of the goods. The customer's own
-- price (bi_t_cust_price, above 0) first; else the price of the customer's level
-- (bi_t_supcust_info.cust_level, 1 when empty) in the goods' default unit (goods_std.prices: level
-- prices comma separated, level 1 first; a level past the list takes the first price); else
-- goods.sale_price. The n-th price is cut out by widening each comma to 100 spaces, so a price list
-- stays under 100 characters.
CREATE FUNCTION dbo.FUNC_GET_ITEM_SALE_PRICE(@cust varchar(50), @goods_id varchar(50))
RETURNS numeric(16, 4)
AS
BEGIN
    RETURN (
        select isnull(
            (select max(p.new_price)
             from bi_t_cust_price p
             where p.cust_id = @cust and p.item_no = @goods_id and p.new_price > 0),
            isnull(
                (select max(convert(numeric(16, 4),
                            isnull(nullif(ltrim(rtrim(substring(r.list, (r.lvl - 1) * 100 + 1, 100))), ''),
                                   ltrim(rtrim(substring(r.list, 1, 100))))))
                 from (select replace(replace(s.prices, N'，', ','), ',',
                                      '                                                                                                    ') as list,
                              (select case when convert(int, isnull(max(c.cust_level), '0')) < 1 then 1
                                           else convert(int, isnull(max(c.cust_level), '0')) end
                               from bi_t_supcust_info c
                               where c.supcust_no = @cust) as lvl
                       from goods_std s
                       where s.goods_id = @goods_id and s.is_default = '1' and isnull(s.prices, '') <> '') r),
                (select max(g.sale_price) from goods g where g.goods_id = @goods_id)))
    )
END
GO

-- ===================================================================== procedures

-- update_sale_barcode @sheet_no: run by CgAssService.AddOrder after it writes a sale order ('S',
-- @sheet_no) and the purchase order ('P') made with it from the same lines. It numbers the sale
-- lines (sheet_sort, in the order they were written), gives each a pick barcode (the sheet's date
-- and number plus the line, 13 digits) and a batch number (sheet number-line), writes both on the
-- purchase order's line of the same sort and item, and adds the weighing task that ScanOrder finds
-- by the pick barcode (receiver: the customer; supplier: the purchase order's).
CREATE PROCEDURE update_sale_barcode
    @sheet_no varchar(30)
AS
update co_t_order_child
set sheet_sort = (select count(*)
                  from co_t_order_child b
                  where b.sheet_no = @sheet_no and b.flow_id <= co_t_order_child.flow_id)
where sheet_no = @sheet_no and sheet_sort is null;

update co_t_order_child
set pick_barcode = substring(@sheet_no, len(@sheet_no) - 9, 10) + substring(convert(varchar(10), 1000 + sheet_sort), 2, 3),
    batch_num    = @sheet_no + '-' + substring(convert(varchar(10), 1000 + sheet_sort), 2, 3)
where sheet_no = @sheet_no;

update co_t_order_child
set pick_barcode = (select s.pick_barcode from co_t_order_child s
                    where s.sheet_no = @sheet_no and s.sheet_sort = co_t_order_child.sheet_sort
                      and s.item_no = co_t_order_child.item_no),
    batch_num    = (select s.batch_num from co_t_order_child s
                    where s.sheet_no = @sheet_no and s.sheet_sort = co_t_order_child.sheet_sort
                      and s.item_no = co_t_order_child.item_no)
where sheet_no = (select min(p.sheet_no)
                  from co_t_order_main p, co_t_order_main m
                  where m.sheet_no = @sheet_no and p.trans_no = 'P' and p.branch_no = m.branch_no
                    and p.oper_id = m.oper_id and isnull(p.ph_sheet_no, '') = isnull(m.ph_sheet_no, '')
                    and isnull(p.memo, '') = isnull(m.memo, '') and p.oper_date >= m.oper_date)
  and exists(select 1 from co_t_order_child s
             where s.sheet_no = @sheet_no and s.sheet_sort = co_t_order_child.sheet_sort
               and s.item_no = co_t_order_child.item_no);

insert into ot_weighing_task (barcode, rec_code, bc_no, item_no, unit_no, order_unit, bala_flag, need_qty, sup_no,
                              req_sheet_no, req_sheet_sort, batch_num, create_time)
select c.pick_barcode, m.sup_no, isnull(m.ph_sheet_no, ''), c.item_no, c.unit_no, c.unit_no,
       (case when c.unit_no in ('kg', 'g', N'斤', N'公斤', N'克') then '1' else '0' end),
       c.order_qnty,
       isnull((select max(p.sup_no)
               from co_t_order_child pc
                        inner join co_t_order_main p on p.sheet_no = pc.sheet_no
               where pc.batch_num = c.batch_num and p.trans_no = 'P'), ''),
       c.sheet_no, c.sheet_sort, c.batch_num, getdate()
from co_t_order_child c
         inner join co_t_order_main m on m.sheet_no = c.sheet_no
where c.sheet_no = @sheet_no
  and not exists(select 1 from ot_weighing_task t where t.barcode = c.pick_barcode);
GO

-- InOrderLoss @begin, @end, @supcust_no, @key, @datarow: purchase-receipt loss per item. For the
-- approved purchase receipts (ic_t_inout_store_master, trans_no 'A') dated @begin to @end, of
-- supplier @supcust_no (all when empty), and items whose number, name or code contains @key: the
-- quantity ordered on the purchase-order lines of the same batch number, the quantity received,
-- the loss (ordered - received), its rate (% of ordered) and its amount at the receipt price; the
-- @datarow items with the largest loss first.
CREATE PROCEDURE InOrderLoss
    @begin      datetime,
    @end        datetime,
    @supcust_no varchar(50),
    @key        nvarchar(100),
    @datarow    int
AS
select top (@datarow)
       x.item_no,
       i.item_subno,
       i.item_name,
       i.unit_no,
       convert(decimal(13, 2), sum(x.order_qty))                   as order_qty,
       convert(decimal(13, 2), sum(x.in_qty))                      as in_qty,
       convert(decimal(13, 2), sum(x.order_qty) - sum(x.in_qty))   as loss_qty,
       convert(decimal(13, 2), case when sum(x.order_qty) = 0 then 0
                                    else (sum(x.order_qty) - sum(x.in_qty)) * 100 / sum(x.order_qty) end) as loss_rate,
       convert(decimal(13, 2), sum((x.order_qty - x.in_qty) * x.price)) as loss_amt
from (select d.item_no,
             isnull(d.in_qty, 0)      as in_qty,
             isnull(d.valid_price, 0) as price,
             isnull((select sum(c.order_qnty)
                     from co_t_order_child c
                              inner join co_t_order_main p on p.sheet_no = c.sheet_no
                     where c.batch_num = d.batch_num and c.item_no = d.item_no and p.trans_no = 'P'),
                    isnull(d.in_qty, 0)) as order_qty
      from ic_t_inout_store_master m
               inner join ic_t_inout_store_detail d on d.sheet_no = m.sheet_no
      where m.trans_no = 'A'
        and m.approve_flag = '1'
        and m.oper_date >= @begin
        and m.oper_date <= @end
        and (isnull(@supcust_no, '') = '' or m.supcust_no = @supcust_no)) x
         left join bi_t_item_info i on i.item_no = x.item_no
where isnull(@key, '') = ''
   or x.item_no like '%' + @key + '%'
   or i.item_name like '%' + @key + '%'
   or i.item_subno like '%' + @key + '%'
group by x.item_no, i.item_subno, i.item_name, i.unit_no
order by sum(x.order_qty) - sum(x.in_qty) desc, x.item_no;
GO

-- ===================================================================== reference rows

-- Sheet-number counters: SS sale orders, HM customer fee sheets, PO purchase orders, CD menu bookings.
INSERT INTO sys_t_sheet_no (sheet_id, sheet_value) VALUES ('SS', 0)
INSERT INTO sys_t_sheet_no (sheet_id, sheet_value) VALUES ('HM', 0)
INSERT INTO sys_t_sheet_no (sheet_id, sheet_value) VALUES ('PO', 0)
INSERT INTO sys_t_sheet_no (sheet_id, sheet_value) VALUES ('CD', 0)
GO
