-- Tables of InterfazCOT (SQL Server; MariaDB takes it as it is)
DROP TABLE IF EXISTS params;
CREATE TABLE params (
    estado varchar(1),
    proxyname varchar(255),
    proxyuser varchar(100),
    proxypass varchar(100),
    link varchar(255),
    path varchar(255),
    rentas_user varchar(100),
    rentas_password varchar(100),
    saphostname varchar(100),
    sapclient int,
    sapsystemnumber int,
    sapuser varchar(50),
    saplanguage varchar(2),
    sappass varchar(100),
    mailFrom varchar(255),
    mailHost varchar(255),
    mailPort int,
    mailUser varchar(255),
    mailPassword varchar(255)
);

DROP TABLE IF EXISTS params_RFC;
CREATE TABLE params_RFC (
    fecha varchar(1),
    v_vkorg varchar(1),
    p_vkorg varchar(1),
    w_vkorg varchar(1),
    i_vbeln varchar(1),
    e_vbeln varchar(1),
    rplf varchar(1),
    rvlf varchar(1),
    no_repetir varchar(1)
);

DROP TABLE IF EXISTS T_I_VBELN;
CREATE TABLE T_I_VBELN (vbeln varchar(10));

DROP TABLE IF EXISTS T_E_VBELN;
CREATE TABLE T_E_VBELN (id varchar(10));

DROP TABLE IF EXISTS resultados;
CREATE TABLE resultados (
    fecha datetime,
    ncomprobante varchar(50),
    archivo varchar(255),
    cintegridad varchar(100),
    remito varchar(50),
    procesado varchar(2),
    error_n varchar(10),
    error_d varchar(2000)
);

DROP TABLE IF EXISTS partidas_arancelarias;
CREATE TABLE partidas_arancelarias (partida_arancelaria varchar(20));

DROP TABLE IF EXISTS archivos;
CREATE TABLE archivos (fecha datetime, secuencia int, archivo varchar(255));

DROP TABLE IF EXISTS alertas;
CREATE TABLE alertas (error_n varchar(10));

DROP TABLE IF EXISTS log;
CREATE TABLE log (fecha datetime, log varchar(8000));

DROP TABLE IF EXISTS grupo_mails_cab;
CREATE TABLE grupo_mails_cab (
    grupo_id varchar(10),
    descripcion varchar(100),
    criterio_seleccion varchar(255),
    subject_ok varchar(255),
    subject_error varchar(255)
);

DROP TABLE IF EXISTS grupo_mails_det;
CREATE TABLE grupo_mails_det (grupo_id varchar(10), mail varchar(255));
