/*
 * Runs parameterized SQL through the inherited db helper to read stock for a product, mapping rows
 * into SPKCB objects or a single decimal. Queries take a warehouse and product code, optionally
 * narrowed by both spec codes, and GetVirtualInventory reads a view instead of the stock table.
 * The request-based entry points read ckdm and spdm from the RequestWrapper, and the two total
 * methods delegate to private string overloads. Every query reads with (nolock), so figures may
 * include uncommitted changes.
 */
using System;
using System.Linq;
using Bralalia.Core;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using Bralalia.Data;

namespace API.Web.Models
{
    public class SPKCBService : ServiceBase<SPKCB>
    {
        /// <summary>
        /// 依据仓库代码和商品代码获取具体的商品信息
        /// (得到的数据，需要自动转换为商品库存信息)
        /// </summary>
        /// <param name="request">仓库代码和商品代码</param>
        /// <returns>商品库存信息集合</returns>
        public object GetInventory(RequestWrapper request)
        {
            // The select list puts the computed available quantity under the alias SL_1 so it
            // lands in SPKCB.SL_1: stored SL minus SL_1 plus SL_2, each null treated as 0; e.g. SL
            // 10, SL_1 3, SL_2 null gives 7. SPDM is not in the select list.
            String strSQL = @"SELECT GG1DM,GG2DM,SL,(isnull(SL, 0)-isnull(SL_1, 0)+isnull(SL_2, 0)) as SL_1 FROM dbo.SPKCB with (nolock) WHERE CKDM = @0 AND SPDM = @1";
            // Arguments bind by position: ckdm to @0, spdm to @1.
            dynamic model = db.Sql(strSQL, request["ckdm"], request["spdm"]).QueryMany<SPKCB>();

            return model;
        }

        /// <summary>
        /// 依据仓库代码和商品代码获取具体的商品库存信息
        /// </summary>
        /// <param name="ckdm">仓库代码</param>
        /// <param name="spdm">商品代码</param>
        /// <returns>商品库存信息集合</returns>
        public System.Collections.Generic.List<SPKCB> GetInventory(string ckdm,string spdm)
        {
            // Same query as the request overload, but the method is typed as List<SPKCB>, so the
            // dynamic result is converted at return.
            String strSQL = @"SELECT GG1DM,GG2DM,SL,(isnull(SL, 0)-isnull(SL_1, 0)+isnull(SL_2, 0)) as SL_1 FROM dbo.SPKCB with (nolock) WHERE CKDM = @0 AND SPDM = @1";
            dynamic model = db.Sql(strSQL, ckdm, spdm).QueryMany<SPKCB>();

            return model;
        }

        /// <summary>
        /// 依据仓库代码和商品代码规格1，规格2获取具体的商品信息
        /// </summary>
        /// <param name="ckdm">仓库代码</param>
        /// <param name="spdm">商品代码</param>
        /// <param name="gg1dm">规格1代码</param>
        /// <param name="gg2dm">规格2代码</param>
        /// <returns>商品库存信息</returns>
        public object GetInventoryForMX(string ckdm, string spdm,string gg1dm,string gg2dm)
        {
            // Adds both spec codes to the filter and reads the result with QuerySingle, so it
            // targets the one row matching all four codes.
            String strSQL = @"SELECT GG1DM,GG2DM,SL,(isnull(SL, 0)-isnull(SL_1, 0)+isnull(SL_2, 0)) as SL_1 FROM dbo.SPKCB with (nolock) WHERE CKDM = @0 AND SPDM = @1 AND GG1DM = @2 AND GG2DM = @3";
            dynamic model = db.Sql(strSQL, ckdm, spdm, gg1dm, gg2dm).QuerySingle<SPKCB>();

            return model;
        }

        /// <summary>
        /// 得到商品虚拟库存信息
        /// 包括'-1', 'A','18','9','8','17','16','5','4','15','14','3','2','13','12','1','0'
        /// ,'11','10'
        /// </summary>
        /// <param name="request">仓库代码,商品代码</param>
        /// <returns>虚拟库存合计集合信息。</returns>
        public object GetVirtualInventory(RequestWrapper request)
        {
            // Sums SL from the virtual view per GG1DM/GG2DM pair, keeping only rows whose DJXZ is
            // in the listed set; e.g. two rows of one pair with SL 4 and null give 4. Only GG1DM,
            // GG2DM and SL are selected, so SL_1 is not filled.
            String strSQL = @"select GG1DM, GG2DM, sum(isnull(SL, 0)) as SL  from ( 
                        select GG1DM, GG2DM, isnull(SL, 0) as SL  from VW_StorAlarm_Virtual with (nolock)  
                        where  CKDM = @0 and SPDM= @1 and DJXZ in ('-1', 'A', '18', '9', '8', '17', '16', '5', '4', '15', '14', '3', '2', '13', '12', '1', '0', '11', '10')) as A  
                        group by GG1DM, GG2DM ";
            dynamic model = db.Sql(strSQL, request["ckdm"], request["spdm"]).QueryMany<SPKCB>();

            return model;
        }

        /// <summary>
        /// 得到指定商品，指定仓库下面的库存。
        /// </summary>
        /// <param name="request">仓库，商品代码</param>
        /// <returns>总量</returns>
        public object GetTotalByCKDM(RequestWrapper request)
        {
            // Reads ckdm and spdm from the request and hands them to the private overload.
            return GetTotalByCKDM(request["ckdm"],request["spdm"]);
        }

        /// <summary>
        /// 得到指定商品，指定仓库下面的库存。
        /// </summary>
        /// <param name="ckdm">仓库代码</param>
        /// <param name="spdm">商品代码</param>
        /// <returns>总量</returns>
        private object GetTotalByCKDM(string ckdm, string spdm)
        {
            // Sums raw SL over all spec rows for one warehouse and product, unlike GetInventory,
            // which reports the adjusted SL_1 per spec.
            string strSQL = @"select sum(sl) sl from dbo.SPKCB with (nolock) where CKDM = @0 AND SPDM = @1";
            decimal sl = db.Sql(strSQL, ckdm, spdm).QuerySingle<decimal>();

            return sl;
        }

        /// <summary>
        /// 得到指定商品查询所有仓库。
        /// </summary>
        /// <param name="request">商品代码</param>
        /// <returns>总量</returns>
        public object GetTotal(RequestWrapper request)
        {
            return GetTotal(request["spdm"]);
        }

        /// <summary>
        /// 得到指定商品查询所有仓库量。
        /// </summary>
        /// <param name="spdm">商品代码</param>
        /// <returns>总量</returns>
        private object GetTotal(string spdm)
        {
            // Same sum without the CKDM filter, so it totals the product across all warehouses.
            string strSQL = @"select sum(sl) sl from dbo.SPKCB with (nolock) where SPDM = @0";
            decimal sl = db.Sql(strSQL, spdm).QuerySingle<decimal>();

            return sl;
        }
    }
}
