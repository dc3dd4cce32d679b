/*
 * Holds the paged SQL that selects result rows ready to send, in one Oracle form and one SQL
 * Server form. Both pick res_fenretix rows with status 'V' and profile 'L' or 'I', attach osm_cnv
 * from osm, and pull in the 'J' and 'B' file contents. Both then number the results by rsp_pac and
 * rsp_num and keep one window of that numbering. Both return the same eight columns in the same
 * order. Both are raw templates whose {0} and {1} slots must be filled before the text is valid
 * SQL.
 */
namespace worker_resultado_envio.Modelo;

/// <summary>
/// Both methods build a new string on each call and keep no state.
/// </summary>
public static class Constantes
{
    /// <summary>
    /// Oracle variant. Results come from res_fenretix rows with status 'V' and profile 'L' or 'I',
    /// joined to osm for the osm_cnv value. LEFT JOINs keep a result even when it has no 'J' or 'B'
    /// file, so json_envio or base64_envio can come back null.
    /// </summary>
    public static string queryBuscaEnvioOracle()
    {
        // {0} is the number of rows to skip and {1} is the page size. With {0}=100 and {1}=50 the
        // window is rn 101 to 150, which is the 101st to 150th result in rsp_pac, rsp_num order.
        // json_tab and b64_tab each keep at most one file per (ap_rsp_pac, ap_rsp_num) pair, the
        // one with the lowest ROWID, so the LEFT JOINs cannot multiply a result row. The DISTINCT
        // in base removes repeated base rows before numbering, so each one counts once toward a
        // page. rn is computed in juntado but left out of the outer column list.
        var sql = @"SELECT
                                rsp_pac,
                                rsp_num,
                                rsp_osm_serie,
                                rsp_osm_num,
                                rsp_perfil,
                                osm_cnv,
                                json_envio,
                                base64_envio
                            FROM (
                                WITH base AS (
                                    SELECT DISTINCT
                                        r.rsp_pac,
                                        r.rsp_num,
                                        r.rsp_osm_serie,
                                        r.rsp_osm_num,
                                        r.rsp_perfil,
                                        o.osm_cnv
                                    FROM res_fenretix r
                                    JOIN osm o
                                      ON r.rsp_osm_serie = o.osm_serie
                                     AND r.rsp_osm_num   = o.osm_num
                                    WHERE r.rsp_status = 'V'
                                      AND r.rsp_perfil in ( 'L', 'I' )
                                ),
                                json_tab AS (
                                    SELECT
                                        ap_rsp_pac,
                                        ap_rsp_num,
                                        ap_arquivo AS json_envio
                                    FROM (
                                        SELECT
                                            ap_rsp_pac,
                                            ap_rsp_num,
                                            ap_arquivo,
                                            ROW_NUMBER() OVER (
                                                PARTITION BY ap_rsp_pac, ap_rsp_num
                                                ORDER BY ROWID
                                            ) rn
                                        FROM arquivo_fenretix
                                        WHERE ap_tipo = 'J'
                                    )
                                    WHERE rn = 1
                                ),
                                b64_tab AS (
                                    SELECT
                                        ap_rsp_pac,
                                        ap_rsp_num,
                                        ap_arquivo AS base64_envio
                                    FROM (
                                        SELECT
                                            ap_rsp_pac,
                                            ap_rsp_num,
                                            ap_arquivo,
                                            ROW_NUMBER() OVER (
                                                PARTITION BY ap_rsp_pac, ap_rsp_num
                                                ORDER BY ROWID
                                            ) rn
                                        FROM arquivo_fenretix
                                        WHERE ap_tipo = 'B'
                                    )
                                    WHERE rn = 1
                                ),
                                juntado AS (
                                    SELECT
                                        b.rsp_pac,
                                        b.rsp_num,
                                        b.rsp_osm_serie,
                                        b.rsp_osm_num,
                                        b.rsp_perfil,
                                        b.osm_cnv,
                                        j.json_envio,
                                        b64.base64_envio,
                                        ROW_NUMBER() OVER (ORDER BY b.rsp_pac, b.rsp_num) AS rn
                                    FROM base b
                                    LEFT JOIN json_tab j
                                      ON j.ap_rsp_pac = b.rsp_pac
                                     AND j.ap_rsp_num = b.rsp_num
                                    LEFT JOIN b64_tab b64
                                      ON b64.ap_rsp_pac = b.rsp_pac
                                     AND b64.ap_rsp_num = b.rsp_num
                                )
                                SELECT
                                    rsp_pac,
                                    rsp_num,
                                    rsp_osm_serie,
                                    rsp_osm_num,
                                    rsp_perfil,
                                    osm_cnv,
                                    json_envio,
                                    base64_envio,
                                    rn
                                FROM juntado
                            )
                            WHERE rn BETWEEN ({0} + 1) AND ({0} + {1})
                            ORDER BY rsp_pac, rsp_num";

        // The text is returned with the {0} and {1} slots still in place. A composite-format call
        // such as string.Format has to supply the offset and the page size. Because they are
        // pasted in as text, they must be plain integers.
        return sql;
    }

    /// <summary>
    /// SQL Server variant. It uses an INNER JOIN on arquivo_fenretix, so a result with no file rows
    /// at all is left out, unlike the Oracle query. MAX over CASE folds the 'J' and 'B' rows into
    /// one row per result, and when several files share a type it keeps the largest value.
    /// </summary>
    public static string queryBuscaEnvioSQL()
    {
        // The join to arquivo_fenretix yields one row per file, so a result with a 'J' and a 'B'
        // file enters as two rows. GROUP BY on the six result columns collapses them to one before
        // paginado numbers them, so a page counts results, not files. A result whose files are
        // neither 'J' nor 'B' still survives the grouping, with both columns null. The window uses
        // the same slots as the Oracle query: {0} rows are skipped and {1} rows are returned, so 0
        // and 20 give rn 1 to 20.
        var sql = @"WITH base AS (
                                            SELECT
                                                r.rsp_pac,
                                                r.rsp_num,
                                                r.rsp_osm_serie,
                                                r.rsp_osm_num,
                                                r.rsp_perfil,
                                                o.osm_cnv,
                                                MAX(CASE WHEN a.ap_tipo = 'J' THEN a.ap_arquivo END) AS json_envio,
                                                MAX(CASE WHEN a.ap_tipo = 'B' THEN a.ap_arquivo END) AS base64_envio
                                            FROM res_fenretix r
                                            JOIN arquivo_fenretix a 
                                                ON a.ap_rsp_pac = r.rsp_pac 
                                                AND a.ap_rsp_num = r.rsp_num
                                            JOIN osm o 
                                                ON r.rsp_osm_serie = o.osm_serie 
                                                AND r.rsp_osm_num   = o.osm_num
                                            WHERE r.rsp_status = 'V'
                                                AND r.rsp_perfil in ( 'L', 'I' )
                                            GROUP BY 
                                                r.rsp_pac,
                                                r.rsp_num,
                                                r.rsp_osm_serie,
                                                r.rsp_osm_num,
                                                r.rsp_perfil,
                                                o.osm_cnv
                                        ),
                                        paginado AS (
                                            SELECT
                                                base.*,
                                                ROW_NUMBER() OVER (ORDER BY rsp_pac, rsp_num) AS rn
                                            FROM base
                                        )
                                        SELECT
                                            rsp_pac,
                                            rsp_num,
                                            rsp_osm_serie,
                                            rsp_osm_num,
                                            rsp_perfil,
                                            osm_cnv,
                                            json_envio,
                                            base64_envio
                                        FROM paginado
                                        WHERE rn BETWEEN ({0} + 1) AND ({0} + {1})
                                        ORDER BY rsp_pac, rsp_num";

        // This is returned unformatted, like the Oracle variant. The SQL holds no other braces, so
        // the text can go through composite formatting without escaping.
        return sql;
    }
}
