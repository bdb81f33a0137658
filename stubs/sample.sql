-- Sample data for a run on this machine: SAP, ARBA and mail stand-ins on 127.0.0.1
INSERT INTO params VALUES ('A', '', '', '', 'http://127.0.0.1:8089/TransporteBienes/SeguridadCliente/presentarRemitos.do',
    '/var/tmp/interfazcot/', '30500000007', 'cot-arba', 'localhost', 300, 0, 'RFC_COT', 'ES', 'sap',
    'cot@localhost', 'localhost', 8025, '', '');
INSERT INTO params VALUES ('I', '', '', '', 'http://127.0.0.1:1/', '/nowhere/', '', '', '', 0, 0, '', '', '', '', '', 0, '', '');

INSERT INTO params_RFC VALUES ('X', ' ', 'X', ' ', ' ', ' ', 'X', ' ', 'X');

INSERT INTO T_I_VBELN VALUES ('0080000001');
INSERT INTO T_E_VBELN VALUES ('0080000099');

INSERT INTO partidas_arancelarias VALUES ('847130'), ('847199'), ('392390'), ('401110');

-- 31: remito ya informado; stored as SI
INSERT INTO alertas VALUES ('31');

INSERT INTO grupo_mails_cab VALUES ('1', 'Planta 0001', '0001', 'COT Planta 0001', 'COT Planta 0001');
INSERT INTO grupo_mails_cab VALUES ('2', 'Planta 0002', '0002;0003', 'COT Planta 0002', 'COT Planta 0002');
INSERT INTO grupo_mails_det VALUES ('1', 'planta1@localhost');
INSERT INTO grupo_mails_det VALUES ('2', 'planta2@localhost');
