/*
 * Builds four SQL texts that select exam result items: laboratory and imaging, each for Oracle and
 * for SQL Server. The methods run nothing. In each text {0} is the inclusive lower bound on
 * rcl_dthr, {1} is the number of rows to skip and {2} is the number of rows to take. Each query
 * gathers result items into a base set, then splits it into NOVO rows, whose patient and order
 * have no res_fenretix row for the profile, and REPROCESSAR rows, tied to the latest such row with
 * status 'R'. It then orders the rows and cuts one page. Laboratory texts keep items with
 * smk_ind_dicom NULL and use profile 'L'; imaging texts keep the rest and use profile 'I'.
 */
namespace worker_resultado.Modelo
{
    /// <summary>
    /// Has no fields or state; each method returns the same fixed verbatim string on every call.
    /// The only braces in the texts are {0}, {1} and {2}, so composite formatting such as
    /// string.Format can fill them without escaping, and any literal brace added to a query would
    /// have to be doubled. Whatever is substituted becomes SQL text as it stands, so {0} must be a
    /// date expression the target database accepts, and {1} and {2} must be whole numbers.
    /// </summary>
    public static class Constantes
    {

        public static string queryBuscaExameslaudoOracle()
        {
            // cnesExecutor follows smk_terc. 'S' takes emp_cnes of the EMP row named by
            // smk_terc_emp_cod. 'N' walks from smm_str to its STR row, up to the parent STR
            // through str_str_cod, and then to that parent's EMP. Any other value gives NULL. Each
            // of the three requester column groups is filled only when the matching smm_mreq_1, _2
            // or _3 flag is 'S'; otherwise it is NULL even when osm_mreq is set. descricaoExames
            // takes the PRE description, then the extended SMK description, then smk_nome. In
            // Oracle an empty string is already NULL, so the NULLIF calls leave values unchanged
            // here while keeping the text in step with SQL Server.
            var sql = @"WITH base AS (
                                        SELECT
                                            CASE smk.smk_terc
                                                WHEN 'S' THEN emp1.emp_cnes
                                                WHEN 'N' THEN emp2.emp_cnes
                                                ELSE NULL
                                            END                                           AS cnesExecutor,
                                            osm.osm_serie                                 AS osm_serie,
                                            osm.osm_num                                   AS osm_num,
                                            'final'                                       AS statusLaudo,
                                            'LAB'                                         AS codCategoria,
                                            'Laboratory'						          AS descricaoCategoria,
                                            agg.exames_concat                             AS ListasExamesAbreviados,
                                            'listaExames'                                 AS listaExames,
                                            pac.pac_numcpf                                AS cpfPaciente,
                                            rcl.rcl_dthr_lib                              AS dataHoraResultado,
                                            CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_cod  END AS idProfissionalSolicitante,
                                            CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_crm  END AS crmSolicitante,
                                            CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_nome END AS nomeSolicitantenome,
                                            CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_cod  END AS idProfissionalSolicitante2,
                                            CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_crm  END AS crmSolicitante2,
                                            CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_nome END AS nomeSolicitantenome2,
                                            CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_cod  END AS idProfissionalSolicitante3,
                                            CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_crm  END AS crmSolicitante3,
                                            CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_nome END AS nomeSolicitantenome3,
                                            psv.psv_cod                                    AS idProfissionalExecutante,
                                            psv.psv_crm                                    AS crmProfissionalExecutante,
                                            psv.psv_nome                                   AS nomeProfissionalExecutante,
                                            'linkPdf'                                      AS linkPDF,
                                            'application/pdf'                              AS tipoArquivo,
                                            'idAtendimentoSistemaOrigem'                   AS idAtendimentoSistemaOrigem,
                                            'completed'                                    AS statusSolicitacao,
                                            '108252007'                                    AS categoriaSolicitacao,
                                            smk.smk_abrev                                  AS descricaoExamesAbreviados,
                                            smm.smm_pre_ccv                                AS codigoTuss,
                                            smm.smm_cod                                    AS codigoInterno,
                                            COALESCE(NULLIF(pre.pre_cnv_descr, ''), NULLIF(smk.smk_desc_extendida, ''), smk.smk_nome)
                                                                                          AS descricaoExames,
                                            osm.osm_dt_solic                               AS dataSolicitacao,
                                            pac.pac_reg                                    AS pac_reg,
                                            rcl.rcl_dthr                                   AS rcl_dthr,
                                            cdg.cdg_texto                                  AS conteudoPdfBase64
                                        FROM OSM osm
                                        JOIN PAC pac            ON pac.pac_reg       = osm.osm_pac
                                        JOIN CNV cnv            ON osm.osm_cnv       = cnv.cnv_cod
                                        JOIN CNV_PARM cnv_parm  ON cnv.cnv_cod       = cnv_parm.cnv_p_cnv_cod 
                                                               AND cnv_parm.cnv_p_id = 'INTEGRACAO_RES'
                                        JOIN SMM smm            ON smm.smm_osm       = osm.osm_num
                                                               AND smm.smm_osm_serie = osm.osm_serie
                                                               AND smm.smm_pac_reg   = pac.pac_reg
                                        JOIN RCL rcl            ON rcl.rcl_osm       = osm.osm_num
                                                               AND rcl.rcl_osm_serie = osm.osm_serie
                                                               AND rcl.rcl_smm       = smm.smm_num
                                        JOIN SMK smk            ON smk.smk_tipo      = smm.smm_tpcod
                                                               AND smk.smk_cod       = smm.smm_cod
                                                               AND smk.smk_ind_dicom is null 
                                        JOIN CTF ctf			ON ctf.ctf_cod = smk.smk_ctf 
											                               AND CTF_CATEG = 'E'         
                                        JOIN PSV psv            ON psv.psv_cod       = smm.smm_med
                                        LEFT JOIN CDG cdg       ON cdg.cdg_serie     = rcl.rcl_cdg_serie
                                                               AND cdg.cdg_num       = rcl.rcl_cdg_num
                                        LEFT JOIN PRE pre       ON pre.pre_tab_cod   = smm.smm_tab_cod
                                                               AND pre.pre_smk_tipo  = smm.smm_tpcod
                                                               AND pre.pre_smk_cod   = smm.smm_cod
                                        LEFT JOIN EMP emp1      ON emp1.emp_cod      = smk.smk_terc_emp_cod
                                        LEFT JOIN STR str2      ON str2.str_cod      = smm.smm_str
                                        LEFT JOIN STR str1      ON str1.str_cod      = str2.str_str_cod
                                        LEFT JOIN EMP emp2      ON emp2.emp_cod      = str1.str_emp_cod
                                        LEFT JOIN PSV psv_req1  ON psv_req1.psv_cod  = osm.osm_mreq
                                        LEFT JOIN PSV psv_req2  ON psv_req2.psv_cod  = osm.osm_mreq_2
                                        LEFT JOIN PSV psv_req3  ON psv_req3.psv_cod  = osm.osm_mreq_3
                                        /* Emulação do FOR XML PATH com DISTINCT usando subquery + LISTAGG */
                                        LEFT JOIN (
                                            SELECT
                                                x.smm_osm,
                                                x.smm_osm_serie,
                                                LISTAGG(x.val, ' / ') WITHIN GROUP (ORDER BY x.val) AS exames_concat
                                            FROM (
                                                SELECT DISTINCT
                                                    smm2.smm_osm,
                                                    smm2.smm_osm_serie,
                                                    COALESCE(NULLIF(TRIM(smk2.smk_abrev), ''), TO_CHAR(smk2.smk_cod)) AS val
                                                FROM SMM smm2
                                                JOIN SMK smk2
                                                  ON smk2.smk_tipo = smm2.smm_tpcod
                                                 AND smk2.smk_cod  = smm2.smm_cod
                                                WHERE smm2.smm_exec IN ( 'L', 'I', 'E' )
                                            ) x
                                            GROUP BY x.smm_osm, x.smm_osm_serie
                                        ) agg
                                          ON agg.smm_osm = osm.osm_num
                                         AND agg.smm_osm_serie = osm.osm_serie
                                        WHERE (1=1)
                                            AND rcl.rcl_stat in ( 'L', 'I', 'E' )
                                            AND rcl.rcl_dthr >= {0}
                                            --AND (osm.osm_serie = 125) AND (osm.osm_num   in (259, 271, 272, 273, 274,275))
                                    )
                                    /* Bloco 1: NOVO (não existe em res_fenretix) */
                                    SELECT *
                                    FROM (
                                        /* Bloco 1: NOVO */
                                        SELECT
                                            b.rcl_dthr                         AS ord_rcl_dthr,  -- coluna usada para ordenar
                                            b.*,
                                            CAST(NULL AS NUMBER(10))           AS rsp_num,
                                            CAST('NOVO' AS VARCHAR2(12))       AS tipo_envio
                                        FROM base b
                                        WHERE NOT EXISTS (
                                            SELECT 1
                                              FROM res_fenretix rp
                                             WHERE rp.rsp_pac       = b.pac_reg
                                               AND rp.rsp_osm_serie = b.osm_serie
                                               AND rp.rsp_osm_num   = b.osm_num
                                               AND rp.rsp_perfil    = 'L'
                                        )
                                        UNION ALL
                                        /* Bloco 2: REPROCESSAR */
                                        SELECT
                                            b.rcl_dthr                         AS ord_rcl_dthr,  -- mesma coluna para ordenar
                                            b.*,
                                            rpr.rsp_num,
                                            CAST('REPROCESSAR' AS VARCHAR2(12)) AS tipo_envio
                                        FROM base b
                                        JOIN (
                                            SELECT rsp_num, rsp_pac, rsp_osm_serie, rsp_osm_num
                                            FROM (
                                                SELECT
                                                    rp.rsp_num,
                                                    rp.rsp_pac,
                                                    rp.rsp_osm_serie,
                                                    rp.rsp_osm_num,
                                                    ROW_NUMBER() OVER (
                                                        PARTITION BY rp.rsp_pac, rp.rsp_osm_serie, rp.rsp_osm_num
                                                        ORDER BY rp.rsp_num DESC
                                                    ) AS rn
                                                FROM res_fenretix rp
                                                WHERE rp.rsp_perfil = 'L'
                                                  AND rp.rsp_status = 'R'
                                            )
                                            WHERE rn = 1
                                        ) rpr
                                          ON rpr.rsp_pac       = b.pac_reg
                                         AND rpr.rsp_osm_serie = b.osm_serie
                                         AND rpr.rsp_osm_num   = b.osm_num
                                    ) q
                                    ORDER BY q.ord_rcl_dthr, q.osm_serie, q.osm_num, q.codigoInterno -- Cláusula ORDER BY é crucial para a paginação
                                                        OFFSET {1} ROWS
                                                        FETCH NEXT {2} ROWS ONLY";

            return sql;


        }

        /// <summary>
        /// Apart from the exam list, base repeats the Oracle laboratory filters and derived
        /// columns. NOVO and REPROCESSAR cannot overlap: NOVO needs no res_fenretix row with
        /// profile 'L' for the patient and order, while REPROCESSAR needs at least one such row
        /// with status 'R'. An order whose 'L' rows all have another status appears in neither
        /// branch. The match is by patient, osm_serie and osm_num only, so every item of an order
        /// takes the same branch; with 'R' rows numbered 7 and 12, every item of that order carries
        /// rsp_num 12.
        /// </summary>
        public static string queryBuscaExamesLaudoSQL()
        {

            // SQL Server form of the laboratory query. It must return the same rows as the Oracle
            // version for the same {0}, {1} and {2}. The exam list uses the FOR XML PATH('')
            // idiom: each distinct abbreviation becomes ' / ' plus the text, ordered by value.
            // Blank abbreviations fall back to the exam code. STUFF(..., 1, 3, '') then cuts the
            // leading three characters. For example 'HB' and 'GLI' give ' / GLI / HB', then 'GLI /
            // HB'. With no qualifying items the subquery is NULL and so is the list. TYPE with
            // .value('.', 'nvarchar(max)') keeps characters such as & or < in the list instead of
            // returning them XML-escaped. CROSS APPLY with TOP 1 ... ORDER BY rsp_num DESC keeps
            // only the latest resend request per result. Because it is CROSS rather than OUTER
            // APPLY, results without an 'R' row drop out of this branch. Paging numbers rows with
            // ROW_NUMBER ordered by rcl_dthr, osm_serie, osm_num and codigoInterno and keeps rn
            // from {1}+1 to {1}+{2}. With skip 20 and
            // page 10 that is rows 21 to 30. The final column list is explicit, so rn is not
            // returned.
            var sql = @" WITH base AS (
                                SELECT
                                    CASE smk.smk_terc
                                        WHEN 'S' THEN emp1.emp_cnes
                                        WHEN 'N' THEN emp2.emp_cnes
                                        ELSE NULL
                                    END                                   AS cnesExecutor,
                                    osm.osm_serie                         AS osm_serie,
                                    osm.osm_num                           AS osm_num,
                                    'final'                               AS statusLaudo,
                                    'LAB'                                 AS codCategoria,
                                    'Laboratory'                          AS descricaoCategoria,
                                    STUFF((
                                        SELECT ' / ' + COALESCE(
                                                            NULLIF(LTRIM(RTRIM(smk2.smk_abrev)), ''),
                                                            CONVERT(varchar(50), smk2.smk_cod)
                                                        )
                                        FROM SMM smm2
                                        JOIN SMK smk2
                                            ON smk2.smk_tipo = smm2.smm_tpcod
                                            AND smk2.smk_cod  = smm2.smm_cod
                                        WHERE smm2.smm_osm        = osm.osm_num
                                            AND smm2.smm_osm_serie  = osm.osm_serie
                                            AND smm2.smm_exec IN ( 'L', 'I', 'E' )
                                        GROUP BY COALESCE(
                                                    NULLIF(LTRIM(RTRIM(smk2.smk_abrev)), ''),
                                                    CONVERT(varchar(50), smk2.smk_cod)
                                                    )
                                        ORDER BY COALESCE(
                                                    NULLIF(LTRIM(RTRIM(smk2.smk_abrev)), ''),
                                                    CONVERT(varchar(50), smk2.smk_cod)
                                                    )
                                        FOR XML PATH(''), TYPE
                                    ).value('.','nvarchar(max)'), 1, 3, '') AS ListasExamesAbreviados,
                                    'listaExames'                         AS listaExames,
                                    pac.pac_numcpf                        AS cpfPaciente,
                                    rcl.rcl_dthr_lib                      AS dataHoraResultado,
                                    CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_cod  END AS idProfissionalSolicitante,
                                    CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_crm  END AS crmSolicitante,
                                    CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_nome END AS nomeSolicitantenome,
                                    CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_cod  END AS idProfissionalSolicitante2,
                                    CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_crm  END AS crmSolicitante2,
                                    CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_nome END AS nomeSolicitantenome2,
                                    CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_cod  END AS idProfissionalSolicitante3,            
                                    CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_crm  END AS crmSolicitante3,
                                    CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_nome END AS nomeSolicitantenome3,
                                    psv.psv_cod                            AS idProfissionalExecutante,
                                    psv.psv_crm                            AS crmProfissionalExecutante,
                                    psv.psv_nome                           AS nomeProfissionalExecutante,
                                    'linkPdf'                              AS linkPDF,
                                    'application/pdf'                      AS tipoArquivo,
                                    'idAtendimentoSistemaOrigem'           AS idAtendimentoSistemaOrigem,
                                    'completed'                            AS statusSolicitacao,
                                    '108252007'                            AS categoriaSolicitacao,
                                    smk.smk_abrev                          AS descricaoExamesAbreviados,
                                    smm.smm_pre_ccv                        AS codigoTuss,
                                    smm.smm_cod                            AS codigoInterno,
                                    COALESCE(NULLIF(pre.pre_cnv_descr, ''), NULLIF(smk.smk_desc_extendida, ''), smk.smk_nome) AS descricaoExames,
                                    osm.osm_dt_solic                       AS dataSolicitacao,
                                    pac.pac_reg                            AS pac_reg,
                                    rcl.rcl_dthr                           AS rcl_dthr,
                                    cdg.cdg_texto                          AS conteudoPdfBase64
                                FROM OSM osm
                                JOIN PAC pac            ON pac.pac_reg = osm.osm_pac
                                JOIN CNV cnv            ON osm.osm_cnv = cnv.cnv_cod
                                JOIN CNV_PARM cnv_parm  ON cnv.cnv_cod = cnv_parm.cnv_p_cnv_cod 
                                                        AND cnv_parm.cnv_p_id = 'INTEGRACAO_RES'
                                JOIN SMM smm            ON smm.smm_osm       = osm.osm_num
                                                        AND smm.smm_osm_serie = osm.osm_serie
                                                        AND smm.smm_pac_reg   = pac.pac_reg
                                JOIN RCL rcl            ON rcl.rcl_osm       = osm.osm_num
                                                        AND rcl.rcl_osm_serie = osm.osm_serie
                                                        AND rcl.rcl_smm       = smm.smm_num
                                JOIN SMK smk            ON smk.smk_tipo      = smm.smm_tpcod
                                                        AND smk.smk_cod      = smm.smm_cod
                                                        AND smk.smk_ind_dicom is null 
                                JOIN CTF ctf            ON ctf.ctf_cod       = smk.smk_ctf 
                                                        AND ctf.ctf_categ    = 'E'         
                                JOIN PSV psv            ON psv.psv_cod       = smm.smm_med
                                LEFT JOIN CDG cdg       ON cdg.cdg_serie     = rcl.rcl_cdg_serie 
                                                        AND cdg.cdg_num      = rcl.rcl_cdg_num
                                LEFT JOIN PRE pre       ON pre.pre_tab_cod   = smm.smm_tab_cod
                                                        AND pre.pre_smk_tipo = smm.smm_tpcod
                                                        AND pre.pre_smk_cod  = smm.smm_cod
                                LEFT JOIN EMP emp1      ON emp1.emp_cod      = smk.smk_terc_emp_cod
                                LEFT JOIN STR str2      ON str2.str_cod      = smm.smm_str
                                LEFT JOIN STR str1      ON str1.str_cod      = str2.str_str_cod
                                LEFT JOIN EMP emp2      ON emp2.emp_cod      = str1.str_emp_cod
                                LEFT JOIN PSV psv_req1  ON psv_req1.psv_cod  = osm.osm_mreq
                                LEFT JOIN PSV psv_req2  ON psv_req2.psv_cod  = osm.osm_mreq_2
                                LEFT JOIN PSV psv_req3  ON psv_req3.psv_cod  = osm.osm_mreq_3
                                WHERE (1=1)
                                    AND rcl.rcl_stat IN ( 'L', 'I', 'E' )
                                    AND rcl.rcl_dthr >= {0}
                            ),
                            dados AS (
                                SELECT 
                                    b.*,
                                    CAST(NULL AS int)           AS rsp_num,
                                    CAST('NOVO' AS varchar(12)) AS tipo_envio
                                FROM base b
                                WHERE NOT EXISTS (
                                    SELECT 1
                                    FROM res_fenretix rp
                                    WHERE rp.rsp_pac        = b.pac_reg
                                        AND rp.rsp_osm_serie  = b.osm_serie
                                        AND rp.rsp_osm_num    = b.osm_num
                                        AND rp.rsp_perfil     = 'L'
                                )
                                UNION ALL
                                SELECT 
                                    b.*,
                                    rpr.rsp_num,
                                    CAST('REPROCESSAR' AS varchar(12)) AS tipo_envio
                                FROM base b
                                CROSS APPLY (
                                    SELECT TOP 1 rp.rsp_num
                                    FROM res_fenretix rp
                                    WHERE rp.rsp_pac        = b.pac_reg
                                        AND rp.rsp_osm_serie  = b.osm_serie
                                        AND rp.rsp_osm_num    = b.osm_num
                                        AND rp.rsp_perfil     = 'L'
                                        AND rp.rsp_status     = 'R'
                                    ORDER BY rp.rsp_num DESC
                                ) rpr
                            ),
                            paginado AS (
                                SELECT
                                    dados.*,
                                    ROW_NUMBER() OVER (ORDER BY rcl_dthr, osm_serie, osm_num, codigoInterno) AS rn
                                FROM dados
                            )
                            SELECT
                                cnesExecutor,
                                osm_serie,
                                osm_num,
                                statusLaudo,
                                codCategoria,
                                descricaoCategoria,
                                ListasExamesAbreviados,
                                listaExames,
                                cpfPaciente,
                                dataHoraResultado,
                                idProfissionalSolicitante,
                                crmSolicitante,
                                nomeSolicitantenome,
                                idProfissionalSolicitante2,
                                crmSolicitante2,
                                nomeSolicitantenome2,
                                idProfissionalSolicitante3,
                                crmSolicitante3,
                                nomeSolicitantenome3,
                                idProfissionalExecutante,
                                crmProfissionalExecutante,
                                nomeProfissionalExecutante,
                                linkPDF,
                                tipoArquivo,
                                idAtendimentoSistemaOrigem,
                                statusSolicitacao,
                                categoriaSolicitacao,
                                descricaoExamesAbreviados,
                                codigoTuss,
                                codigoInterno,
                                descricaoExames,
                                dataSolicitacao,
                                pac_reg,
                                rcl_dthr,
                                conteudoPdfBase64,
                                rsp_num,
                                tipo_envio
                            FROM paginado
                            WHERE rn BETWEEN ({1} + 1) AND ({1} + {2})
                            ORDER BY rcl_dthr";
            // Because the outer SELECT names its columns, a column added to base reaches the
            // caller only if it is also listed there. NOVO rows return rsp_num as NULL and
            // tipo_envio 'NOVO'; REPROCESSAR rows return the chosen rsp_num. Which rows form the
            // page is fixed by rn, but the closing ORDER BY uses rcl_dthr alone, so rows with the
            // same rcl_dthr have no set order within the page. Unlike the Oracle text, no
            // ord_rcl_dthr column is returned.
            return sql;
        }

        /// <summary>
        /// SQL Server text of the imaging query. Its joins and filters match the laboratory query
        /// except in two places: it keeps exams whose smk_ind_dicom is not NULL, and it checks
        /// res_fenretix with profile 'I'. As a result the two queries never return the same SMK
        /// item. It builds no exam list. Instead each row carries descricaoProcedimento, chosen
        /// from the PRE description, then the extended SMK description, then smk_nome, plus
        /// smm_obs_amostra as descricaoComplementar. Requester groups hold psv_crm, psv_cpf and
        /// psv_nome, each gated by its smm_mreq flag, and the executing professional is given by
        /// psv_crm and psv_nome only.
        /// </summary>
        public static string queryBuscaExamesImagemSQL()
        {

            // base sets pedido to a fixed text, but the outer SELECT does not list it, so it is
            // not returned. intentSolicitacao, statusSolicitacao, categoriaSolicitacao and the
            // other literal columns hold the same value on every row. dados and paginado work as
            // in the laboratory text: CROSS APPLY TOP 1 picks the latest 'R' request per patient
            // and order, then rn is numbered over rcl_dthr, osm_serie, osm_num and codigoInterno.
            // With {1} as 0 and {2} as 50, rn 1 to 50 are kept; with {1} as 50, rn 51 to 100 are
            // kept.
            var sql = @"WITH base AS (
                        SELECT
                            CASE smk.smk_terc
                                WHEN 'S' THEN emp1.emp_cnes
                                WHEN 'N' THEN emp2.emp_cnes
                                ELSE NULL
                            END AS cnesExecutor,
                            osm.osm_serie AS osm_serie,
                            osm.osm_num AS osm_num,
                            'final'                               AS statusLaudo,
                            'RAD' AS codCategoria,
                            'Radiology' AS descricaoCategoria, -- Descrição adaptada para Imagem
                            smm.smm_pre_ccv AS codigoTuss,
                            smm.smm_cod AS codigoInterno,
                            COALESCE(NULLIF(pre.pre_cnv_descr, ''), NULLIF(smk.smk_desc_extendida, ''), smk.smk_nome) AS descricaoProcedimento,
                            smm.smm_obs_amostra AS descricaoComplementar,
                            pac.pac_numcpf AS cpfPaciente,
                            rcl.rcl_dthr_lib AS dataHoraResultado,
                            psv.psv_crm AS crmProfissionalExecutante,
                            psv.psv_nome AS nomeProfissionalExecutante,
                            'application/pdf' AS tipoArquivo,
                            'idAtendimentoSistemaOrigem' AS idAtendimentoSistemaOrigem,
                            'completed' AS statusSolicitacao,
                            'Pedido' AS pedido,
                            'order' AS intentSolicitacao,
                            '363679005' AS categoriaSolicitacao,
                            osm.osm_dt_solic AS dataSolicitacao,
                            CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_crm END AS crmSolicitante,
                            CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_crm END AS crmSolicitante2,
                            CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_crm END AS crmSolicitante3,
                            CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_cpf END AS cpfSolicitante,
                            CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_cpf END AS cpfSolicitante2,
                            CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_cpf END AS cpfSolicitante3,
                            CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_nome END AS nomeSolicitante,
                            CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_nome END AS nomeSolicitante2,
                            CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_nome END AS nomeSolicitante3,
                            cdg.cdg_texto AS conteudoPdfBase64,
                            pac.pac_reg AS pac_reg,
                            rcl.rcl_dthr AS rcl_dthr
                        FROM OSM osm
                        JOIN PAC pac ON pac.pac_reg = osm.osm_pac
                        JOIN CNV cnv ON osm.osm_cnv = cnv.cnv_cod
                        JOIN CNV_PARM cnv_parm ON cnv.cnv_cod = cnv_parm.cnv_p_cnv_cod
                            AND cnv_parm.cnv_p_id = 'INTEGRACAO_RES'
                        JOIN SMM smm ON smm.smm_osm = osm.osm_num
                            AND smm.smm_osm_serie = osm.osm_serie
                            AND smm.smm_pac_reg = pac.pac_reg
                        JOIN RCL rcl ON rcl.rcl_osm = osm.osm_num
                            AND rcl.rcl_osm_serie = osm.osm_serie
                            AND rcl.rcl_smm = smm.smm_num
                        JOIN SMK smk ON smk.smk_tipo = smm.smm_tpcod
                            AND smk.smk_cod = smm.smm_cod
                            AND smk.smk_ind_dicom is not null 
                        JOIN CTF ctf ON ctf.ctf_cod = smk.smk_ctf
                            AND ctf.ctf_categ = 'E'
                        JOIN PSV psv ON psv.psv_cod = smm.smm_med
                        LEFT JOIN CDG cdg ON cdg.cdg_serie = rcl.rcl_cdg_serie
                            AND cdg.cdg_num = rcl.rcl_cdg_num
                        LEFT JOIN PRE pre ON pre.pre_tab_cod = smm.smm_tab_cod
                            AND pre.pre_smk_tipo = smm.smm_tpcod
                            AND pre.pre_smk_cod = smm.smm_cod
                        LEFT JOIN EMP emp1 ON emp1.emp_cod = smk.smk_terc_emp_cod
                        LEFT JOIN STR str2 ON str2.str_cod = smm.smm_str
                        LEFT JOIN STR str1 ON str1.str_cod = str2.str_str_cod
                        LEFT JOIN EMP emp2 ON emp2.emp_cod = str1.str_emp_cod
                        LEFT JOIN PSV psv_req1 ON psv_req1.psv_cod = osm.osm_mreq
                        LEFT JOIN PSV psv_req2 ON psv_req2.psv_cod = osm.osm_mreq_2
                        LEFT JOIN PSV psv_req3 ON psv_req3.psv_cod = osm.osm_mreq_3
                        WHERE (1=1)
                           AND rcl.rcl_stat IN ( 'L', 'I', 'E' )
                           AND rcl.rcl_dthr >= {0}
                    ),
                    dados AS (
                        SELECT
                            b.*,
                            CAST(NULL AS int) AS rsp_num,
                            CAST('NOVO' AS varchar(12)) AS tipo_envio
                        FROM base b
                        WHERE NOT EXISTS (
                            SELECT 1
                            FROM res_fenretix rp
                            WHERE rp.rsp_pac = b.pac_reg
                                AND rp.rsp_osm_serie = b.osm_serie
                                AND rp.rsp_osm_num = b.osm_num
                                AND rp.rsp_perfil = 'I' 
                        )
                        UNION ALL
                        SELECT
                            b.*,
                            rpr.rsp_num,
                            CAST('REPROCESSAR' AS varchar(12)) AS tipo_envio
                        FROM base b
                        CROSS APPLY (
                            SELECT TOP 1 rp.rsp_num
                            FROM res_fenretix rp
                            WHERE rp.rsp_pac = b.pac_reg
                                AND rp.rsp_osm_serie = b.osm_serie
                                AND rp.rsp_osm_num = b.osm_num
                                AND rp.rsp_perfil = 'I' 
                                AND rp.rsp_status = 'R'
                            ORDER BY rp.rsp_num DESC
                        ) rpr
                    ),
                    paginado AS (
                        SELECT
                            dados.*,
                            ROW_NUMBER() OVER (ORDER BY rcl_dthr, osm_serie, osm_num, codigoInterno) AS rn
                        FROM dados
                    )
                    SELECT
                        cnesExecutor,
                        osm_serie,
                        osm_num,
                        statusLaudo,
                        codCategoria,
                        descricaoCategoria,
                        codigoTuss,
                        codigoInterno,
                        descricaoProcedimento,
                        descricaoComplementar,
                        cpfPaciente,
                        dataHoraResultado,
                        crmProfissionalExecutante,
                        nomeProfissionalExecutante,
                        tipoArquivo,
                        idAtendimentoSistemaOrigem,
                        statusSolicitacao,
                        intentSolicitacao,
                        categoriaSolicitacao,
                        dataSolicitacao,
                        crmSolicitante,
                        cpfSolicitante,
                        nomeSolicitante,
                        crmSolicitante2,
                        cpfSolicitante2,
                        nomeSolicitante2,
                        crmSolicitante3,
                        cpfSolicitante3,
                        nomeSolicitante3,
                        pac_reg,
                        rcl_dthr,
                        conteudoPdfBase64,
                        rsp_num,
                        tipo_envio
                    FROM paginado
                    WHERE rn BETWEEN ({1} + 1) AND ({1} + {2})
                    ORDER BY rcl_dthr";

            // Rows come back with rsp_num NULL for NOVO and the highest 'R' rsp_num for
            // REPROCESSAR. This is the same split as the laboratory text, but against profile 'I'
            // rows. A result whose patient and order already have 'I' rows in res_fenretix, none
            // of them with status 'R', is left out until such a row exists. Page membership
            // follows the four-key rn, while the closing ORDER BY sorts the page by rcl_dthr only.
            return sql;
        }

        /// <summary>
        /// Returns the imaging result query for Oracle, the counterpart of
        /// queryBuscaExamesImagemSQL, written as queryBuscaExameslaudoOracle is: ROW_NUMBER in a
        /// subquery where SQL Server uses CROSS APPLY, and OFFSET/FETCH where SQL Server uses
        /// ROW_NUMBER. It takes the same {0}, {1} and {2}.
        /// </summary>
        public static string queryBuscaExamesImagemOracle()
        {
            // base is the same as in queryBuscaExamesImagemSQL. The REPROCESSAR branch ranks every
            // res_fenretix row with profile 'I' and status 'R' by rsp_num descending within each
            // patient and order, keeps rank 1, and joins on patient, osm_serie and osm_num. This
            // yields the same rsp_num as CROSS APPLY TOP 1; with rows 7 and 12, it keeps 12.
            // Because the outer query is SELECT *, each row also carries ord_rcl_dthr first and
            // pedido among the base columns, and the SQL Server text returns neither.
            var sql = @"WITH base AS (
                        SELECT
                            CASE smk.smk_terc
                                WHEN 'S' THEN emp1.emp_cnes
                                WHEN 'N' THEN emp2.emp_cnes
                                ELSE NULL
                            END AS cnesExecutor,
                            osm.osm_serie AS osm_serie,
                            osm.osm_num AS osm_num,
                            'final'                               AS statusLaudo,
                            'RAD' AS codCategoria,
                            'Radiology' AS descricaoCategoria, -- Descrição adaptada para Imagem
                            smm.smm_pre_ccv AS codigoTuss,
                            smm.smm_cod AS codigoInterno,
                            COALESCE(NULLIF(pre.pre_cnv_descr, ''), NULLIF(smk.smk_desc_extendida, ''), smk.smk_nome) AS descricaoProcedimento,
                            smm.smm_obs_amostra AS descricaoComplementar,
                            pac.pac_numcpf AS cpfPaciente,
                            rcl.rcl_dthr_lib AS dataHoraResultado,
                            psv.psv_crm AS crmProfissionalExecutante,
                            psv.psv_nome AS nomeProfissionalExecutante,
                            'application/pdf' AS tipoArquivo,
                            'idAtendimentoSistemaOrigem' AS idAtendimentoSistemaOrigem,
                            'completed' AS statusSolicitacao,
                            'Pedido' AS pedido,
                            'order' AS intentSolicitacao,
                            '363679005' AS categoriaSolicitacao,
                            osm.osm_dt_solic AS dataSolicitacao,
                            CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_crm END AS crmSolicitante,
                            CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_crm END AS crmSolicitante2,
                            CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_crm END AS crmSolicitante3,
                            CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_cpf END AS cpfSolicitante,
                            CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_cpf END AS cpfSolicitante2,
                            CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_cpf END AS cpfSolicitante3,
                            CASE WHEN smm.smm_mreq_1 = 'S' THEN psv_req1.psv_nome END AS nomeSolicitante,
                            CASE WHEN smm.smm_mreq_2 = 'S' THEN psv_req2.psv_nome END AS nomeSolicitante2,
                            CASE WHEN smm.smm_mreq_3 = 'S' THEN psv_req3.psv_nome END AS nomeSolicitante3,
                            cdg.cdg_texto AS conteudoPdfBase64,
                            pac.pac_reg AS pac_reg,
                            rcl.rcl_dthr AS rcl_dthr
                        FROM OSM osm
                        JOIN PAC pac ON pac.pac_reg = osm.osm_pac
                        JOIN CNV cnv ON osm.osm_cnv = cnv.cnv_cod
                        JOIN CNV_PARM cnv_parm ON cnv.cnv_cod = cnv_parm.cnv_p_cnv_cod
                            AND cnv_parm.cnv_p_id = 'INTEGRACAO_RES'
                        JOIN SMM smm ON smm.smm_osm = osm.osm_num
                            AND smm.smm_osm_serie = osm.osm_serie
                            AND smm.smm_pac_reg = pac.pac_reg
                        JOIN RCL rcl ON rcl.rcl_osm = osm.osm_num
                            AND rcl.rcl_osm_serie = osm.osm_serie
                            AND rcl.rcl_smm = smm.smm_num
                        JOIN SMK smk ON smk.smk_tipo = smm.smm_tpcod
                            AND smk.smk_cod = smm.smm_cod
                            AND smk.smk_ind_dicom is not null 
                        JOIN CTF ctf ON ctf.ctf_cod = smk.smk_ctf
                            AND ctf.ctf_categ = 'E'
                        JOIN PSV psv ON psv.psv_cod = smm.smm_med
                        LEFT JOIN CDG cdg ON cdg.cdg_serie = rcl.rcl_cdg_serie
                            AND cdg.cdg_num = rcl.rcl_cdg_num
                        LEFT JOIN PRE pre ON pre.pre_tab_cod = smm.smm_tab_cod
                            AND pre.pre_smk_tipo = smm.smm_tpcod
                            AND pre.pre_smk_cod = smm.smm_cod
                        LEFT JOIN EMP emp1 ON emp1.emp_cod = smk.smk_terc_emp_cod
                        LEFT JOIN STR str2 ON str2.str_cod = smm.smm_str
                        LEFT JOIN STR str1 ON str1.str_cod = str2.str_str_cod
                        LEFT JOIN EMP emp2 ON emp2.emp_cod = str1.str_emp_cod
                        LEFT JOIN PSV psv_req1 ON psv_req1.psv_cod = osm.osm_mreq
                        LEFT JOIN PSV psv_req2 ON psv_req2.psv_cod = osm.osm_mreq_2
                        LEFT JOIN PSV psv_req3 ON psv_req3.psv_cod = osm.osm_mreq_3
                        WHERE (1=1)
                           AND rcl.rcl_stat IN ( 'L', 'I', 'E' )
                           AND rcl.rcl_dthr >= {0}
                    )
                    SELECT *
                    FROM (
                        SELECT
                            b.rcl_dthr                          AS ord_rcl_dthr,
                            b.*,
                            CAST(NULL AS NUMBER(10))            AS rsp_num,
                            CAST('NOVO' AS VARCHAR2(12))        AS tipo_envio
                        FROM base b
                        WHERE NOT EXISTS (
                            SELECT 1
                              FROM res_fenretix rp
                             WHERE rp.rsp_pac       = b.pac_reg
                               AND rp.rsp_osm_serie = b.osm_serie
                               AND rp.rsp_osm_num   = b.osm_num
                               AND rp.rsp_perfil    = 'I'
                        )
                        UNION ALL
                        SELECT
                            b.rcl_dthr                          AS ord_rcl_dthr,
                            b.*,
                            rpr.rsp_num,
                            CAST('REPROCESSAR' AS VARCHAR2(12)) AS tipo_envio
                        FROM base b
                        JOIN (
                            SELECT rsp_num, rsp_pac, rsp_osm_serie, rsp_osm_num
                            FROM (
                                SELECT
                                    rp.rsp_num,
                                    rp.rsp_pac,
                                    rp.rsp_osm_serie,
                                    rp.rsp_osm_num,
                                    ROW_NUMBER() OVER (
                                        PARTITION BY rp.rsp_pac, rp.rsp_osm_serie, rp.rsp_osm_num
                                        ORDER BY rp.rsp_num DESC
                                    ) AS rn
                                FROM res_fenretix rp
                                WHERE rp.rsp_perfil = 'I'
                                  AND rp.rsp_status = 'R'
                            )
                            WHERE rn = 1
                        ) rpr
                          ON rpr.rsp_pac       = b.pac_reg
                         AND rpr.rsp_osm_serie = b.osm_serie
                         AND rpr.rsp_osm_num   = b.osm_num
                    ) q
                    ORDER BY q.ord_rcl_dthr, q.osm_serie, q.osm_num, q.codigoInterno
                    OFFSET {1} ROWS
                    FETCH NEXT {2} ROWS ONLY";

            // OFFSET and FETCH apply after ORDER BY q.ord_rcl_dthr, q.osm_serie, q.osm_num,
            // q.codigoInterno, so rows come back in that full order, not by rcl_dthr alone as in
            // the SQL Server text. With {1} as 0 and {2} as 50, the first 50 rows return; a page
            // past the end returns no rows. NULLs in the requester, CDG or PRE columns come from
            // unmatched left joins or from smm_mreq flags that are not 'S'.
            return sql;
        }

    }
}
