-- Part of the SQL Server stand-in (not the real database): the tables the workers read or write,
-- with the columns and types their entities, DbContexts and raw SQL use. Names are lower case and
-- unquoted, so T-SQL's case-insensitive names reach them in any spelling.

-- Results sent to the health plan (status G generated, V validated, P sent, E error, R reprocess,
-- M/I report generation running) and their files (J envelope JSON, B PDF in base64).
CREATE TABLE res_fenretix (
  rsp_pac int NOT NULL,
  rsp_num int NOT NULL,
  rsp_osm_serie smallint,
  rsp_osm_num int,
  rsp_mensagem varchar(500),
  rsp_usr_login varchar(20),
  rsp_nwa_id_envio int,
  rsp_nwa_id_retorno int,
  rsp_ntentativa int NOT NULL DEFAULT 0,
  rsp_dthr_envio timestamp,
  rsp_dthr_reenvio timestamp,
  rsp_hsp smallint,
  rsp_cth int,
  rsp_dthr timestamp NOT NULL DEFAULT localtimestamp,
  rsp_dthr_geracao timestamp,
  rsp_status char(1) NOT NULL,
  rsp_perfil char(1) NOT NULL,
  PRIMARY KEY (rsp_pac, rsp_num)
);

CREATE TABLE arquivo_fenretix (
  ap_rsp_pac int NOT NULL,
  ap_rsp_num int NOT NULL,
  ap_tipo char(1) NOT NULL,
  ap_arquivo text,
  PRIMARY KEY (ap_rsp_pac, ap_rsp_num, ap_tipo)
);

-- Settings by group and code (SMART/RSP_INTER, RSP_PERIOD, RSP_PERDMA).
CREATE TABLE ini (
  ini_ing_cod varchar(30) NOT NULL,
  ini_cod varchar(30) NOT NULL,
  ini_valor varchar(255),
  PRIMARY KEY (ini_ing_cod, ini_cod)
);

-- Counters: CNT_NUM is the last id handed out for (CNT_TIPO, CNT_SERIE), e.g. NWA and LWL.
CREATE TABLE cnt (
  cnt_tipo varchar(3) NOT NULL,
  cnt_serie smallint NOT NULL,
  cnt_num int,
  PRIMARY KEY (cnt_tipo, cnt_serie)
);

-- Exchange bodies and the log line that links a request to its reply.
CREATE TABLE nwa (
  nwa_id int PRIMARY KEY,
  nwa_descricao varchar(200),
  nwa_xml text NOT NULL
);

CREATE TABLE lwl (
  lwl_id int PRIMARY KEY,
  lwl_dthr timestamp NOT NULL,
  lwl_usr_login char(10) NOT NULL,
  lwl_gr_ses_id int NOT NULL,
  lwl_url varchar(200),
  lwl_method varchar(100),
  lwl_nwa_id_envio int NOT NULL REFERENCES nwa,
  lwl_nwa_id_retorno int NOT NULL REFERENCES nwa,
  lwl_b2b_padrao varchar(10),
  lwl_osm_serie smallint,
  lwl_osm_num int,
  lwl_msg text,
  lwl_num_origem varchar(100),
  lwl_versao varchar(20),
  lwl_smm_num int,
  lwl_ind_pdf char(1),
  lwl_rcl_cod varchar(8),
  lwl_tabela varchar(50),
  lwl_chave varchar(100),
  lwl_status char(1),
  lwl_cod_debug_externo varchar(100)
);

-- Template id of the health plan's API for each result type (TP_PIN_CONFIG) and version.
CREATE TABLE template_fenretix (
  tp_pin_int_cod varchar(30) NOT NULL,
  tp_pin_config varchar(50) NOT NULL,
  tp_versao int NOT NULL,
  tp_template varchar(100) NOT NULL,
  tp_dthr timestamp NOT NULL,
  PRIMARY KEY (tp_pin_int_cod, tp_pin_config, tp_versao)
);

-- Report print requests of the report-generation worker.
CREATE TABLE log_gl (
  log_gl_id int PRIMARY KEY,
  log_gl_dthr timestamp NOT NULL,
  log_gl_acao varchar(50),
  log_gl_dado text,
  log_gl_concluido int NOT NULL DEFAULT 0,
  log_gl_mensagem varchar(255)
);

-- Integrations (its), their parameters per group (pin: URL_GENERICA, KEY, CLIENT_KEY, ...), the
-- sectors that use them (uin) and the health plan parameters that point at a sector (cnv_parm).
CREATE TABLE its (
  its_codigo varchar(30) PRIMARY KEY,
  its_descricao varchar(100),
  its_ativo char(1) NOT NULL
);

CREATE TABLE pin (
  pin_int_cod varchar(30) NOT NULL REFERENCES its,
  pin_gcc_cod int NOT NULL,
  pin_config varchar(50) NOT NULL,
  pin_valor varchar(500),
  PRIMARY KEY (pin_int_cod, pin_gcc_cod, pin_config)
);

CREATE TABLE uin (
  uin_cod varchar(20) NOT NULL,
  uin_its_cod varchar(30) NOT NULL REFERENCES its,
  uin_gcc_cod int NOT NULL,
  uin_ativo char(1) NOT NULL,
  PRIMARY KEY (uin_cod, uin_its_cod)
);

CREATE TABLE cnv (
  cnv_cod varchar(10) PRIMARY KEY,
  cnv_nome varchar(100)
);

CREATE TABLE cnv_parm (
  cnv_p_cnv_cod varchar(10) NOT NULL REFERENCES cnv,
  cnv_p_id varchar(30) NOT NULL,
  cnv_p_valor varchar(255),
  PRIMARY KEY (cnv_p_cnv_cod, cnv_p_id)
);

-- Endpoint settings read by PConnect.LoadConfigAsync.
CREATE TABLE pconnect_config (
  pconnect_config_id int PRIMARY KEY,
  pconnect_config_ind_ativo char(1),
  pconnect_config_url varchar(200),
  pconnect_config_key varchar(500)
);

CREATE TABLE pconnect_endpoint (
  pconnect_endpoint_id varchar(50) PRIMARY KEY,
  pconnect_endpoint_path varchar(200)
);

-- Patients, professionals, companies, sectors, exam catalogue and price table.
CREATE TABLE pac (
  pac_reg int PRIMARY KEY,
  pac_nome varchar(100),
  pac_numcpf varchar(14)
);

CREATE TABLE psv (
  psv_cod int PRIMARY KEY,
  psv_nome varchar(100),
  psv_crm int,
  psv_cpf varchar(14)
);

CREATE TABLE emp (
  emp_cod int PRIMARY KEY,
  emp_nome varchar(100),
  emp_cnes varchar(10)
);

CREATE TABLE str (
  str_cod varchar(10) PRIMARY KEY,
  str_nome varchar(100),
  str_str_cod varchar(10),
  str_emp_cod int
);

CREATE TABLE ctf (
  ctf_cod varchar(10) PRIMARY KEY,
  ctf_nome varchar(100),
  ctf_categ char(1)
);

CREATE TABLE smk (
  smk_tipo varchar(2) NOT NULL,
  smk_cod varchar(20) NOT NULL,
  smk_nome varchar(100),
  smk_abrev varchar(30),
  smk_desc_extendida varchar(255),
  smk_ind_dicom char(1),
  smk_ctf varchar(10),
  smk_terc char(1),
  smk_terc_emp_cod int,
  PRIMARY KEY (smk_tipo, smk_cod)
);

CREATE TABLE pre (
  pre_tab_cod varchar(10) NOT NULL,
  pre_smk_tipo varchar(2) NOT NULL,
  pre_smk_cod varchar(20) NOT NULL,
  pre_cnv_descr varchar(255),
  PRIMARY KEY (pre_tab_cod, pre_smk_tipo, pre_smk_cod)
);

-- Service orders (osm), their items (smm), item results (rcl) and result documents (cdg).
CREATE TABLE osm (
  osm_serie smallint NOT NULL,
  osm_num int NOT NULL,
  osm_pac int NOT NULL,
  osm_cnv varchar(10),
  osm_mreq int,
  osm_mreq_2 int,
  osm_mreq_3 int,
  osm_dt_solic timestamp,
  osm_dthr timestamp,
  PRIMARY KEY (osm_serie, osm_num)
);

CREATE TABLE smm (
  smm_osm_serie smallint NOT NULL,
  smm_osm int NOT NULL,
  smm_num int NOT NULL,
  smm_pac_reg int NOT NULL,
  smm_tpcod varchar(2) NOT NULL,
  smm_cod varchar(20) NOT NULL,
  smm_med int,
  smm_tab_cod varchar(10),
  smm_str varchar(10),
  smm_exec char(1),
  smm_mreq_1 char(1),
  smm_mreq_2 char(1),
  smm_mreq_3 char(1),
  smm_pre_ccv varchar(20),
  smm_obs_amostra varchar(255),
  smm_dthr_lanc timestamp,
  PRIMARY KEY (smm_osm_serie, smm_osm, smm_num)
);

CREATE TABLE cdg (
  cdg_serie int NOT NULL,
  cdg_num int NOT NULL,
  cdg_titulo varchar(100),
  cdg_del_logica char(1),
  cdg_texto text,
  PRIMARY KEY (cdg_serie, cdg_num)
);

CREATE TABLE rcl (
  rcl_osm_serie smallint NOT NULL,
  rcl_osm int NOT NULL,
  rcl_smm int NOT NULL,
  rcl_pac int,
  rcl_tpcod varchar(2),
  rcl_cod varchar(20),
  rcl_med int,
  rcl_stat char(1),
  rcl_dthr timestamp,
  rcl_dthr_lib timestamp,
  rcl_cdg_serie int,
  rcl_cdg_num int,
  PRIMARY KEY (rcl_osm_serie, rcl_osm, rcl_smm)
);
