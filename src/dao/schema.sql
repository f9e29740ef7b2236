create table if not exists dd_printers (
    id integer primary key autoincrement,
    printername varchar(200) not null,
    status integer not null default 0,
    shopid integer,
    pstatus varchar(20),
    psize integer not null default 58,
    pbites integer not null default 19200,
    isdefault integer not null default 0,
    fontsize integer not null default 0,
    isprintjiedan integer not null default 0,
    isprintxiadan integer not null default 0,
    ismaidanprint integer not null default 0,
    isprintexcep integer not null default 0,
    isprintcuicai integer not null default 0
);
create table if not exists dd_printerQueue (
    id integer primary key autoincrement,
    printername varchar(200) not null,
    cfmainkey integer,
    pcontent text not null,
    status integer not null default 0,
    printtype integer not null default 0,
    addtime varchar(50)
);
create table if not exists dd_user (
    shopid varchar(50),
    autoconfirm varchar(10) default '0',
    dprinter varchar(200)
);
create table if not exists dd_shop_windows (
    windowid varchar(50),
    windowname varchar(200),
    windowdesc varchar(500),
    shopid varchar(50),
    addtime varchar(50),
    status integer default 0,
    printname varchar(200),
    printnum integer default 0,
    isdefault integer default 0,
    porder integer default 0,
    isyicaiyidan integer default 0
);
create table if not exists dd_window_item (
    winitemid integer primary key autoincrement,
    windowid varchar(50),
    itemid varchar(50),
    addtime varchar(50),
    itemcategoryid varchar(50)
);
create table if not exists cf_meal (
    cfmealkey varchar(50) primary key,
    createdate varchar(50),
    shopkey varchar(50),
    tableno varchar(50),
    iscomplete integer default 0,
    serialno varchar(50),
    exceptionplan varchar(200),
    exceptionremark varchar(500),
    islocal integer default 0
);
create table if not exists cf_main (
    cfmainkey varchar(50) primary key,
    cfmealkey varchar(50),
    memberkey varchar(50),
    type varchar(20),
    amount numeric,
    realpay numeric,
    createdate varchar(50),
    orderno varchar(50),
    tableno varchar(50),
    shopkey varchar(50),
    youhui numeric,
    state varchar(20),
    customRemark varchar(500),
    peoplenum varchar(20),
    sctime varchar(50),
    remark varchar(500),
    exceptionplan varchar(200),
    exceptionremark varchar(500),
    exceptionamount numeric,
    exceptionamountun numeric,
    exceptionamountal numeric,
    isconfirm varchar(10),
    iscomplete varchar(10),
    issong varchar(10),
    isexception varchar(10),
    serialno varchar(50),
    introduce varchar(500)
);
create table if not exists cf_detail (
    cfdetailkey varchar(50) primary key,
    cfmainkey varchar(50),
    createdate varchar(50),
    itemkey varchar(50),
    type varchar(20),
    num numeric,
    iscomplete varchar(10),
    isexception varchar(10),
    price numeric,
    exceptionremark varchar(500),
    youhui numeric default 0,
    weight numeric
);
create table if not exists dd_meal_tips (
    cfmealkey varchar(50),
    feiyong numeric,
    addtime varchar(50),
    state varchar(20)
);
create table if not exists table_pos (
    tableposkey varchar(50) primary key,
    state integer default 0,
    opentime varchar(50),
    peoples varchar(20)
);
