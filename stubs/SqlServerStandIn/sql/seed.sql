-- Part of the SQL Server stand-in (not the real database): the smallest data that lets each job
-- run on sample input. Times are relative to the start, so the samples are always in the window.
-- The health plan API is the stand-in of stubs/FhirApiStandIn on its default port; its key and
-- client credentials are the ones in stubs/FhirApiStandIn/appsettings.json.

INSERT INTO ini (ini_ing_cod, ini_cod, ini_valor) VALUES
  ('SMART', 'RSP_INTER', '1'),    -- cycle of the workers, in minutes
  ('SMART', 'RSP_PERIOD', '30'),  -- results of the last 30 ...
  ('SMART', 'RSP_PERDMA', 'D');   -- ... days

INSERT INTO cnt (cnt_tipo, cnt_serie, cnt_num) VALUES ('NWA', 0, 0), ('LWL', 0, 0);

INSERT INTO its (its_codigo, its_descricao, its_ativo) VALUES ('RESFENRETIX', 'Resultados para o plano de saude', 'S');
INSERT INTO pin (pin_int_cod, pin_gcc_cod, pin_config, pin_valor) VALUES
  ('RESFENRETIX', 1, 'URL_GENERICA', 'http://127.0.0.1:5081'),
  ('RESFENRETIX', 1, 'KEY', 'local-api-key'),
  ('RESFENRETIX', 1, 'CLIENT_KEY', 'local-client'),
  ('RESFENRETIX', 1, 'CLIENT_SECRET', 'local-secret'),
  ('RESFENRETIX', 1, 'OID', '2.16.840.1.113883.3.9999.1'),
  ('RESFENRETIX', 1, 'RESULTADO_LABORATORIO', '1'),  -- template versions
  ('RESFENRETIX', 1, 'LAUDO_IMAGEM', '1');
INSERT INTO uin (uin_cod, uin_its_cod, uin_gcc_cod, uin_ativo) VALUES ('RES01', 'RESFENRETIX', 1, 'S');
INSERT INTO cnv (cnv_cod, cnv_nome) VALUES ('UNI', 'Plano de saude');
INSERT INTO cnv_parm (cnv_p_cnv_cod, cnv_p_id, cnv_p_valor) VALUES ('UNI', 'INTEGRACAO_RES', 'RES01');

INSERT INTO template_fenretix (tp_pin_int_cod, tp_pin_config, tp_versao, tp_template, tp_dthr) VALUES
  ('RESFENRETIX', 'RESULTADO_LABORATORIO', 1, 'tpl-resultado-laboratorio', localtimestamp),
  ('RESFENRETIX', 'LAUDO_IMAGEM', 1, 'tpl-laudo-imagem', localtimestamp);

INSERT INTO pac (pac_reg, pac_nome, pac_numcpf) VALUES (1, 'Maria da Silva', '12345678909'), (2, 'Joao Souza', '98765432100');
INSERT INTO psv (psv_cod, psv_nome, psv_crm, psv_cpf) VALUES
  (1, 'Dra. Ana Lima', 12345, '11122233344'),
  (2, 'Dr. Paulo Reis', 54321, '55566677788');
INSERT INTO emp (emp_cod, emp_nome, emp_cnes) VALUES (1, 'Laboratorio Central', '1234567'), (2, 'Imagem Terceira', '7654321');
INSERT INTO str (str_cod, str_nome, str_str_cod, str_emp_cod) VALUES ('HOSP', 'Hospital', NULL, 1), ('LAB', 'Laboratorio', 'HOSP', NULL), ('RX', 'Radiologia', 'HOSP', NULL);
INSERT INTO ctf (ctf_cod, ctf_nome, ctf_categ) VALUES ('EXA', 'Exames', 'E');
INSERT INTO smk (smk_tipo, smk_cod, smk_nome, smk_abrev, smk_desc_extendida, smk_ind_dicom, smk_ctf, smk_terc, smk_terc_emp_cod) VALUES
  ('LB', 'HMG', 'Hemograma completo', 'HEMOGRAMA', NULL, NULL, 'EXA', 'N', NULL),
  ('LB', 'GLI', 'Glicose', ' ', NULL, NULL, 'EXA', 'N', NULL),
  ('IM', 'RXT', 'Radiografia de torax', 'RX TORAX', 'Radiografia de torax PA e perfil', 'S', 'EXA', 'S', 2);
INSERT INTO pre (pre_tab_cod, pre_smk_tipo, pre_smk_cod, pre_cnv_descr) VALUES ('AMB', 'LB', 'HMG', 'HEMOGRAMA COM CONTAGEM DE PLAQUETAS');

-- Order 1/100: two laboratory items (new). 1/101: one imaging item (new). 1/102: one laboratory
-- item already sent and marked R (reprocess). 1/90: the validated result of res_fenretix below.
-- 1/91: a report generation left running.
INSERT INTO osm (osm_serie, osm_num, osm_pac, osm_cnv, osm_mreq, osm_mreq_2, osm_mreq_3, osm_dt_solic, osm_dthr) VALUES
  (1, 100, 1, 'UNI', 2, NULL, NULL, localtimestamp - interval '2 days', localtimestamp - interval '2 days'),
  (1, 101, 2, 'UNI', 2, 1, NULL, localtimestamp - interval '2 days', localtimestamp - interval '2 days'),
  (1, 102, 1, 'UNI', 2, NULL, NULL, localtimestamp - interval '3 days', localtimestamp - interval '3 days'),
  (1, 90, 1, 'UNI', 2, NULL, NULL, localtimestamp - interval '5 days', localtimestamp - interval '5 days'),
  (1, 91, 2, 'UNI', 2, NULL, NULL, localtimestamp - interval '1 day', localtimestamp - interval '1 day');
INSERT INTO smm (smm_osm_serie, smm_osm, smm_num, smm_pac_reg, smm_tpcod, smm_cod, smm_med, smm_tab_cod, smm_str, smm_exec, smm_mreq_1, smm_mreq_2, smm_mreq_3, smm_pre_ccv, smm_obs_amostra, smm_dthr_lanc) VALUES
  (1, 100, 1, 1, 'LB', 'HMG', 1, 'AMB', 'LAB', 'L', 'S', 'N', 'N', '40304361', NULL, localtimestamp - interval '2 days'),
  (1, 100, 2, 1, 'LB', 'GLI', 1, 'AMB', 'LAB', 'L', 'S', 'N', 'N', '40302040', NULL, localtimestamp - interval '2 days'),
  (1, 101, 1, 2, 'IM', 'RXT', 2, 'AMB', 'RX', 'L', 'S', 'S', 'N', '40805026', 'Sem alteracoes', localtimestamp - interval '2 days'),
  (1, 102, 1, 1, 'LB', 'HMG', 1, 'AMB', 'LAB', 'L', 'S', 'N', 'N', '40304361', NULL, localtimestamp - interval '3 days');
INSERT INTO cdg (cdg_serie, cdg_num, cdg_titulo, cdg_del_logica, cdg_texto) VALUES
  (1, 1, 'Laudo laboratorio', 'N', 'JVBERi0xLjQKMSAwIG9iago8PCAvVHlwZSAvQ2F0YWxvZyAvUGFnZXMgMiAwIFIgPj4KZW5kb2JqCjIgMCBvYmoKPDwgL1R5cGUgL1BhZ2VzIC9LaWRzIFszIDAgUl0gL0NvdW50IDEgPj4KZW5kb2JqCjMgMCBvYmoKPDwgL1R5cGUgL1BhZ2UgL1BhcmVudCAyIDAgUiAvTWVkaWFCb3ggWzAgMCAyMDAgMTAwXSA+PgplbmRvYmoKeHJlZgowIDQKMDAwMDAwMDAwMCA2NTUzNSBmIAowMDAwMDAwMDA5IDAwMDAwIG4gCjAwMDAwMDAwNTggMDAwMDAgbiAKMDAwMDAwMDExNSAwMDAwMCBuIAp0cmFpbGVyCjw8IC9TaXplIDQgL1Jvb3QgMSAwIFIgPj4Kc3RhcnR4cmVmCjE4NgolJUVPRgo='),
  (1, 2, 'Laudo imagem', 'N', 'JVBERi0xLjQKMSAwIG9iago8PCAvVHlwZSAvQ2F0YWxvZyAvUGFnZXMgMiAwIFIgPj4KZW5kb2JqCjIgMCBvYmoKPDwgL1R5cGUgL1BhZ2VzIC9LaWRzIFszIDAgUl0gL0NvdW50IDEgPj4KZW5kb2JqCjMgMCBvYmoKPDwgL1R5cGUgL1BhZ2UgL1BhcmVudCAyIDAgUiAvTWVkaWFCb3ggWzAgMCAyMDAgMTAwXSA+PgplbmRvYmoKeHJlZgowIDQKMDAwMDAwMDAwMCA2NTUzNSBmIAowMDAwMDAwMDA5IDAwMDAwIG4gCjAwMDAwMDAwNTggMDAwMDAgbiAKMDAwMDAwMDExNSAwMDAwMCBuIAp0cmFpbGVyCjw8IC9TaXplIDQgL1Jvb3QgMSAwIFIgPj4Kc3RhcnR4cmVmCjE4NgolJUVPRgo='),
  (1, 3, 'Laudo laboratorio', 'N', 'JVBERi0xLjQKMSAwIG9iago8PCAvVHlwZSAvQ2F0YWxvZyAvUGFnZXMgMiAwIFIgPj4KZW5kb2JqCjIgMCBvYmoKPDwgL1R5cGUgL1BhZ2VzIC9LaWRzIFszIDAgUl0gL0NvdW50IDEgPj4KZW5kb2JqCjMgMCBvYmoKPDwgL1R5cGUgL1BhZ2UgL1BhcmVudCAyIDAgUiAvTWVkaWFCb3ggWzAgMCAyMDAgMTAwXSA+PgplbmRvYmoKeHJlZgowIDQKMDAwMDAwMDAwMCA2NTUzNSBmIAowMDAwMDAwMDA5IDAwMDAwIG4gCjAwMDAwMDAwNTggMDAwMDAgbiAKMDAwMDAwMDExNSAwMDAwMCBuIAp0cmFpbGVyCjw8IC9TaXplIDQgL1Jvb3QgMSAwIFIgPj4Kc3RhcnR4cmVmCjE4NgolJUVPRgo=');
INSERT INTO rcl (rcl_osm_serie, rcl_osm, rcl_smm, rcl_pac, rcl_tpcod, rcl_cod, rcl_med, rcl_stat, rcl_dthr, rcl_dthr_lib, rcl_cdg_serie, rcl_cdg_num) VALUES
  (1, 100, 1, 1, 'LB', 'HMG', 1, 'L', localtimestamp - interval '1 day', localtimestamp - interval '1 day', 1, 1),
  (1, 100, 2, 1, 'LB', 'GLI', 1, 'L', localtimestamp - interval '1 day' + interval '1 minute', localtimestamp - interval '1 day', 1, 1),
  (1, 101, 1, 2, 'IM', 'RXT', 2, 'L', localtimestamp - interval '1 day' + interval '2 minutes', localtimestamp - interval '1 day', 1, 2),
  (1, 102, 1, 1, 'LB', 'HMG', 1, 'L', localtimestamp - interval '2 days', localtimestamp - interval '2 days', 1, 3);

INSERT INTO res_fenretix (rsp_pac, rsp_num, rsp_osm_serie, rsp_osm_num, rsp_mensagem, rsp_usr_login, rsp_ntentativa, rsp_hsp, rsp_cth, rsp_dthr, rsp_dthr_geracao, rsp_status, rsp_perfil) VALUES
  (1, 1, 1, 90, 'Laudo gerado e validado.', 'ALNORA', 0, 0, 0, localtimestamp - interval '4 days', localtimestamp - interval '4 days', 'V', 'L'),
  (1, 2, 1, 102, 'Resultado de laboratorio gerado.', 'ALNORA', 0, 0, 0, localtimestamp - interval '2 days', localtimestamp - interval '2 days', 'R', 'L'),
  (2, 1, 1, 91, 'Gerando laudo.', 'ALNORA', 0, 0, 0, localtimestamp - interval '2 hours', localtimestamp - interval '2 hours', 'M', 'I');
INSERT INTO arquivo_fenretix (ap_rsp_pac, ap_rsp_num, ap_tipo, ap_arquivo) VALUES
  (1, 1, 'J', '{"variables": {"oidSistemaOrigem": "2.16.840.1.113883.3.9999.1", "cnesExecutor": "1234567", "statusLaudo": "final", "codCategoria": "LAB", "descricaoCategoria": "Laboratory", "listasExamesAbreviados": "HEMOGRAMA", "cpfPaciente": "12345678909", "uuid1": "5b0f4c8e-2d4a-4f7e-9a51-0c3f2b6d7e01", "exames": [{"codigoTuss": "40304361", "codigoInterno": "HMG", "descricaoProcedimento": "HEMOGRAMA"}], "tipoArquivo": "application/pdf", "idAtendimentoSistemaOrigem": "190", "statusSolicitacao": "completed", "categoriaSolicitacao": "108252007"}}'),
  (1, 1, 'B', 'JVBERi0xLjQKMSAwIG9iago8PCAvVHlwZSAvQ2F0YWxvZyAvUGFnZXMgMiAwIFIgPj4KZW5kb2JqCjIgMCBvYmoKPDwgL1R5cGUgL1BhZ2VzIC9LaWRzIFszIDAgUl0gL0NvdW50IDEgPj4KZW5kb2JqCjMgMCBvYmoKPDwgL1R5cGUgL1BhZ2UgL1BhcmVudCAyIDAgUiAvTWVkaWFCb3ggWzAgMCAyMDAgMTAwXSA+PgplbmRvYmoKeHJlZgowIDQKMDAwMDAwMDAwMCA2NTUzNSBmIAowMDAwMDAwMDA5IDAwMDAwIG4gCjAwMDAwMDAwNTggMDAwMDAgbiAKMDAwMDAwMDExNSAwMDAwMCBuIAp0cmFpbGVyCjw8IC9TaXplIDQgL1Jvb3QgMSAwIFIgPj4Kc3RhcnR4cmVmCjE4NgolJUVPRgo=');
