/*
 * Gathers per-user client settings into one ZXMAIN. Set creates the object and lets GetLatestPrice
 * fill the JH/PF/PH, KC and BillDateLimit members. It then assigns each remaining member from its
 * own single-row query against ZXMAIN, MAIN, MAIN2, DataPrecision, UserParams or
 * WangPu_ParamSetting, plus two RoleFuncsService calls. Most flags are returned as read;
 * GetYSForBiils combines two flags, and the two flags read as text fall back to fixed defaults
 * when empty.
 */
using System;
using System.Linq;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;

namespace API.Web.Models
{
    public class ZXMAINService : ServiceBase<ZXMAIN>
    {
        /// <summary>
        /// userCode reaches only the two RoleFuncsService calls and GetXYSHControl; every other
        /// member comes out the same for all users.
        /// </summary>
        public ZXMAIN Set(string userCode)
        {
            var zxMain = new ZXMAIN();

            GetLatestPrice(zxMain);

            // Read once, so both RoleFuncsService calls see the same EnablePFXHD value from row 1.
            var canUseXHD = GetUsePFXHDFlag();
            zxMain.PricePrivilege = new RoleFuncsService().SetPricePrivilege(userCode, canUseXHD);
            zxMain.UserRight = new RoleFuncsService().SetUserRight(userCode, canUseXHD);
            zxMain.GoodsAttriName = GetAttriNameOfGoods();
            zxMain.PricePrecision = GetPricePrecision();
            zxMain.AutoCodeForShangPin = GetShangPinAutoCodeFlag();
            zxMain.YSForBills = this.GetYSForBiils();
            //20140410增加信用审核控制，1.信用控制点，2.客户审核 begin
            //是否使用信用审核
            zxMain.UseXYSH = this.GetUseXYSH();
            //用户信用控制点，如果审核在单据调资上调用，在客户资料保存时调用
            zxMain.XYControlPoint = this.GetXYControlPoint();
            //当个用户是否有信用审核的权限
            zxMain.XYSHControl = this.GetXYSHControl(userCode);
            //end 20140410
            //查询方式（外面查询的时候是否要选择起始终止条件）
            zxMain.SearchWay = GetSearchWay();

            return zxMain;
        }
        //获取最新价格基础数据
        public void GetLatestPrice(ZXMAIN zxMain)
        {
            #region [获取最新价格基础数据]
            {
                // ZXMAIN rows '2', '5' and '4' supply bflt4 for the JH, PF and PH members
                // respectively.
                string sql = "SELECT bflt4 FROM ZXMAIN WHERE ID = '2'";
                zxMain.LatestPriceForJH = db.Sql(sql).QuerySingle<int>();

                sql = "SELECT bflt4 FROM ZXMAIN WHERE ID = '5'";
                zxMain.LatestPriceForPF = db.Sql(sql).QuerySingle<int>();

                sql = "SELECT bflt4 FROM ZXMAIN WHERE ID = '4'";
                zxMain.LatestPriceForPH = db.Sql(sql).QuerySingle<int>();
            }
            #endregion

            #region [获取单据中物品调整控制]
            {
                // The aliases become the member names of the returned row, and ISNULL gives '0'
                // for any NULL column.
                string sql = @"SELECT isnull(BYZD2, '0') AS IsAlertForPHTZD,
                isnull(BYZD3, '0') as CanNotSaveForPHTZD,
                isnull(BYZD4, '0') as CanNotYSForPHTZD,
                isnull(FLAG15,'0') as IsAlertForPH,
                Isnull(FLAG16,'0') as CanNotSaveForPH,
                Isnull(FLAG17,'0') as CanNotYSForPH 
                FROM ZXMAIN WHERE ID = '4'";

                zxMain.KCControlForPH = db.Sql(sql).QuerySingle<Object>();

                // Same six columns, taken from row '5', with PF in each alias.
                sql = @"SELECT isnull(BYZD2, '0') AS IsAlertForPFTZD,
                isnull(BYZD3, '0') as CanNotSaveForPFTZD,
                isnull(BYZD4, '0') as CanNotYSForPFTZD,
                isnull(FLAG15,'0') as IsAlertForPF,
                Isnull(FLAG16,'0') as CanNotSaveForPF,
                Isnull(FLAG17,'0') as CanNotYSForPF 
                FROM ZXMAIN WHERE ID = '5'";
                zxMain.KCControlForPF = db.Sql(sql).QuerySingle<Object>();

                sql = "SELECT isnull(BYZD10,'0') as KCVerifyFlagForFHD, ISNULL(BYZD11,'0') as KCVerifyFlagForTZD FROM dbo.MAIN WHERE ID = '0'";
                // Read dynamically so both aliases can be converted to int; with no row, both
                // members keep their default of 0.
                dynamic ret = db.Sql(sql).QuerySingle<Object>();
                if (ret != null)
                {
                    zxMain.KCVerifyFlagForFHD = GConvert.To<int>(ret.KCVerifyFlagForFHD, 0);
                    zxMain.KCVerifyFlagForTZD = GConvert.To<int>(ret.KCVerifyFlagForTZD, 0);
                }
            }
            #endregion

            #region [单据日期限制]
            {
                // MAIN2 row '0' supplies FLAG22, BEIZ11 and BEIZ12 under the names DateLimit,
                // BeforeDays and AfterDays.
                string sql = "SELECT Isnull(FLAG22,'0') AS DateLimit,Isnull(BEIZ11,'0') AS BeforeDays,Isnull(BEIZ12,'0') AS AfterDays FROM dbo.MAIN2 WHERE ID = '0'";
                zxMain.BillDateLimit = db.Sql(sql).QuerySingle<Object>();
            }
            #endregion
        }


        //获取商品配型名称
        private Object GetAttriNameOfGoods()
        {
            // The six FJMC columns of MAIN row '0' are passed back unchanged as one row.
            string sql = "SELECT FJMC5,FJMC6,FJMC7,FJMC8,FJMC9,FJMC10 FROM MAIN WHERE ID = '0'";
            var attriName = db.Sql(sql).QuerySingle<Object>();

            return attriName;
        }

        //物品小数点
        private Object GetPricePrecision()
        {
            // Only the iListID 3 row is read, with its two columns renamed MWCLFS and MWJSFS.
            string sql = "SELECT iCalStation AS MWCLFS,iCalKind AS MWJSFS FROM DataPrecision WHERE iListID =3";
            var ret = db.Sql(sql).QuerySingle<Object>();

            return ret;
        }
        //使用新会单
        private int GetUsePFXHDFlag()
        {
            string sql = "SELECT EnablePFXHD FROM dbo.WangPu_ParamSetting WHERE ID = 1";
            int result = db.Sql(sql).QuerySingle<int>();
            return result; 
        }
        /// <summary>
        /// 20140624商品自动编码
        /// </summary>
        private int GetShangPinAutoCodeFlag()
        {
            // FLAG11 of MAIN2 row 0 is returned as read.
            string sql = "SELECT FLAG11 FROM MAIN2 WHERE ID=0";
            int result = db.Sql(sql).QuerySingle<int>();
            return result;
        }

        /// <summary>
        /// 应收明细、应付明细
        /// 如果应收明细两个选项都被选中则可以使用
        /// </summary>
        private int GetYSForBiils()
        {
           string sql = "SELECT FLAG28 FROM MAIN2 WHERE ID=0";
           int result1 = db.Sql(sql).QuerySingle<int>();

           sql = "SELECT FLAG31 FROM MAIN2 WHERE ID=0";
           int result2 = db.Sql(sql).QuerySingle<int>();
           // Returns 1 only when FLAG28 is 1 and FLAG31 is 2; for example, FLAG28 1 with FLAG31 1
           // gives 0.
           if ((result1 == 1)&&(result2==2))
           {
               return 1;
           }
           else
           {
               return 0;
           }
        }

        /// <summary>
        ///是否使用信用审核    
        /// </summary>
        private int GetUseXYSH()
        {
           // MAIN2 row '2' is the same row that YSYFService.GetXyxx reads FLAG7 and BFLT3 from.
           string sql = "SELECT FLAG6 FROM dbo.MAIN2 WHERE ID='2'";
           int result = db.Sql(sql).QuerySingle<int>();
           return result;
        }
        
        //获取信用控制点
        private int GetXYControlPoint()
        {
           // FLAG8 of MAIN2 row '2' is returned as read.
           string sql = "SELECT FLAG8 FROM dbo.MAIN2 WHERE ID='2'";
           int result = db.Sql(sql).QuerySingle<int>();
           return result;
        }
        private int GetXYSHControl(string usercode)
        {
           // vDefine9 is text: null or empty gives 0, otherwise Convert.ToInt32 parses it and
           // throws FormatException on non-numeric text.
           string sql = "SELECT vDefine9 FROM UserParams where vUserCode = @0";
           string result = db.Sql(sql,usercode).QuerySingle<string>();
           if (string.IsNullOrEmpty(result)) {
               return 0;
           }
           return System.Convert.ToInt32(result);
        }


        private int GetSearchWay()
        {
            // FLAG10 is read as text; null or empty falls back to 2, unlike the default of 0 in
            // GetXYSHControl.
            const string sql = "select FLAG10 from MAIN2 where ID = '0'";
            string result = db.Sql(sql).QuerySingle<string>();
            if (string.IsNullOrEmpty(result))
            {
                return 2;
            }
            return System.Convert.ToInt32(result);
        }
    }
}
