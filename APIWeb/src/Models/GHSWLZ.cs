/*
 * Produces two ledger reports by staging results in a SQL Server global temp table whose name is
 * new on each call. GetWLZ aggregates VW_GHSYFMX per GHSDM into that table with SELECT INTO, then
 * pages over it through the generic listing path. GetWLZMX has two stored procedures prepare and
 * fill the table, then reads all of it back. Both switch to a shared connection first and delete
 * the table's rows after reading.
 */
using System;
using System.Linq;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using System.Data.SqlClient;
namespace API.Web.Models
{
    public class GHSWLZService : ServiceBase<GHSWLZ>
    {
        public object GetWLZ(RequestWrapper request)
        {
            // The ## table is created by one statement and read by later ones. Holding one shared
            // connection keeps the creating session alive, so the table still exists when the
            // paging query and the delete run.
            db.UseSharedConnection(true);
            // A fresh GUID makes each global name unique, so concurrent requests never write into
            // the same table.
            string TableName = string.Format("##BSTempTableName{0}", Guid.NewGuid().ToString("N").ToUpper());
            // Dates split the rows three ways. QCJE sums rows before rq_s (@0). The period columns
            // sum rows from rq_s through rq_e (@1), inclusive. The QM columns sum everything up to
            // rq_e. A row inside the range therefore counts in both a period column and the QM
            // totals.
            string querySql = "SELECT GONGHUOSHANG.GHSDM,GONGHUOSHANG.GHSMC,\r\n                         SUM(CASE WHEN RQ < @0 AND  isnull(FPLX,'999') not in ('1','2','3','5') then JE1 ELSE 0 END)+SUM(CASE WHEN RQ < @0 AND FPLX='4' THEN JE3 ELSE 0 END)-SUM(CASE WHEN RQ < @0 THEN JE2 ELSE 0 END) AS QCJE,\r\n                         SUM(CASE WHEN RQ BETWEEN @0 AND @1 AND DJXZ IN ('0','3','5','M','P') THEN JE1 ELSE 0 END) AS JHJE,\r\n                         SUM(CASE WHEN RQ BETWEEN @0 AND @1 AND DJXZ IN ('1','4','6','N','Q') THEN -JE1 ELSE 0 END) AS THJE,\r\n                         SUM(CASE WHEN RQ BETWEEN @0 AND @1 AND DJXZ='2' THEN JE1 ELSE 0 END) AS JGJE,\r\n                         SUM(CASE WHEN RQ BETWEEN @0 AND @1 AND DJXZ='B' THEN JE1 ELSE 0 END) AS FYJE,\r\n                         SUM(CASE WHEN RQ BETWEEN @0 AND @1 AND DJXZ='A' THEN JE1 ELSE 0 END) AS TZJE,\r\n                         SUM(CASE WHEN RQ BETWEEN @0 AND @1 AND  isnull(FPLX,'999') not in ('0','1','2','3','5') then JE1 ELSE 0 END) AS BQYF,\r\n                         SUM(CASE WHEN RQ BETWEEN @0 AND @1 AND DJXZ IN ('C') AND FPLX not IN ('3','4','5') THEN JE ELSE 0 END) AS BQFK,\r\n                         SUM(CASE WHEN RQ BETWEEN @0 AND @1 AND DJXZ='C' AND FPLX='3' THEN JE ELSE 0 END) AS DJJE,\r\n                         SUM(CASE WHEN RQ BETWEEN @0 AND @1 AND DJXZ='C' AND FPLX='4' THEN JE ELSE 0 END) AS CDJE,\r\n                         SUM(CASE WHEN RQ BETWEEN @0 AND @1 AND DJXZ='C' AND FPLX='5' THEN JE ELSE 0 END) AS JZJE,\r\n                         SUM(CASE WHEN RQ <= @1 AND  isnull(FPLX,'999') not in ('1','2','3','5') then JE1 ELSE 0 END)+SUM(CASE WHEN RQ <= @1 and 4 <= 5 AND FPLX='4' THEN JE3 ELSE 0 END) AS QMJE1,\r\n                         SUM(CASE WHEN RQ <= @1 AND DJXZ='C' THEN JE3 ELSE 0 END) AS QMJE2_1,SUM(CASE WHEN RQ <= @1  and 4 <= 5 THEN JE2 ELSE 0 END) AS QMJE2_2,\r\n                         SUM(CASE WHEN RQ <= @1  THEN JE2 ELSE 0 END)+SUM(CASE WHEN RQ <= @1 AND DJXZ='C' THEN JE3 ELSE 0 END) AS QMJE2,\r\n                         SUM(CASE WHEN RQ <= @1  AND  isnull(FPLX,'999') not in ('1','2','3','5') then JE1 ELSE 0 END)+ SUM(CASE WHEN RQ <= @1 AND FPLX='4' THEN JE3 ELSE 0 END)-SUM(CASE WHEN RQ <= @1 THEN JE2 ELSE 0 END) AS QMJE \r\n                         INTO " + TableName + @" FROM VW_GHSYFMX 
                         INNER JOIN GONGHUOSHANG ON VW_GHSYFMX.GHSDM=GONGHUOSHANG.GHSDM 
                         WHERE VW_GHSYFMX.YS='1'";
            // GROUP BY is held apart and appended last because the optional filters below extend
            // the WHERE clause, which must come before it.
            string groupSql = " GROUP BY GONGHUOSHANG.GHSDM,GONGHUOSHANG.GHSMC";
            if (!ValidateHelper.IsNull(request["ghsdm"])) querySql += " AND GONGHUOSHANG.GHSDM = @2";
            // Only an explicit "0" limits rows to areas linked to usercode in UserAreas. An absent
            // or different value leaves every area in.
            if (!ValidateHelper.IsNull(request["allareas"]) && request["allareas"]=="0")
            {
                querySql += " and Exists(select top 1 1 from UserAreas where UserAreas.vUserCode=@3 and UserAreas.QYDM=GONGHUOSHANG.QYDM)";
            }
            if (!ValidateHelper.IsNull(request["allvendors"]) && request["allvendors"] == "0")
            {
                querySql += " and Exists(select top 1 1 from UserVendors where UserVendors.vUserCode=@3 and UserVendors.GHSDM=GONGHUOSHANG.GHSDM)";
            }
            // A missing ghsdm or usercode is passed as an empty string, so @2 and @3 are always
            // bound even when the filters that use them were not appended.
            this.db.Sql(querySql + groupSql, request["rq_s"], request["rq_e"], request["ghsdm"] ?? "", request["usercode"] ?? "").Execute();
            // These settings carry only the ordering and an empty from. The temp table is set as
            // the source on the ParamQuery below.
            var settingXml = @"<settings defaultOrderBy='GHSDM Asc'>
                            <select>
                                 *
                            </select>
                            <from>
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXml);
            ParamQuery pQuery = request.ToParamQuery();
            pQuery.From(TableName);
            var ret = this.GetDynamicListWithPaging(pQuery);
            // The rows are cleared only after ret has been built from them.
            querySql = "delete from " + TableName;
            this.db.Sql(querySql).Execute();
            return ret;
        }
        public object GetWLZMX(RequestWrapper request)
        {
            this.db.UseSharedConnection(true);
            string TableName = string.Format("##BSTempTableName{0}", Guid.NewGuid().ToString("N").ToUpper());
            // Pro_CreateTJ is called with the generated name before Pro_GetGHSYFWLLSZ, which gets
            // the same name as @12. The SELECT below then reads that table, so this order matters.
            string procName = " EXEC Pro_CreateTJ '',@0";
            this.db.Sql(procName, TableName).Execute();
            procName = "EXEC Pro_GetGHSYFWLLSZ @0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12";
            // Only ghsdm, rq_s and rq_e come from the request. The nine arguments between them and
            // the table name are fixed literals.
            this.db.Sql(procName, request["ghsdm"], request["rq_s"], request["rq_e"],"1","","","0","0","1","1","0","0",TableName).Execute();
            procName = "SELECT NOID,RQ,DJBH,DJMC,SL,JE_DEC,JE_ADD,JE_JYSK,DJJE,ZJE,QMJE3 FROM " + TableName;
            // The whole table comes back unpaged, as a list of dynamic rows.
            dynamic ret = this.db.Sql(procName).QueryMany<dynamic>();
            procName = "delete from " + TableName;
            this.db.Sql(procName).Execute();
            return ret;
        }
    }
    /// <summary>
    /// Has no properties and serves only as the type argument of GHSWLZService.
    /// </summary>
    public class GHSWLZ:ModelBase
    {
    }
}
