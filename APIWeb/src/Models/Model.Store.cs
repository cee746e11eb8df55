/*
 * Holds a store record with an integer code key and a name, and a service that saves it to the
 * WangPu_Store table. Edit builds XML settings that match rows by StoreCode and passes them, with
 * the incoming JSON, to the base Edit. The overridden OnBeforEditMaster hook first rejects a name
 * that another code already uses. For new records only, it then assigns the next code through
 * GetNewKey.
 */
using System.Web;
using Bralalia.Core;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    /// <summary>
    /// 门店资料
    /// </summary>
    public class Store:ModelBase
    {
        /// <summary>
        /// 编码
        /// </summary>
        [PrimaryKeyAttribute]
        public int	StoreCode {get;set;}

        /// <summary>
        /// 名称
        /// </summary>
        public string	StoreName {get;set;}

    }

    public class StoreService:ServiceBase<Store>{
        public object Edit(JObject data){
            string whereStr = @"<settings>
                            <select>
                                top 1 1
                            </select>
                            <table>WangPu_Store</table>
                            <where>
                                <field name='StoreCode' cp='equal'></field>
                            </where>
                          </settings>";
            var settings = RequestWrapper.Instance().LoadSettingXmlString(whereStr) ;

            // The reply below is built from this.Msg, which holds the duplicate-name error when
            // the hook refuses the save.
            var ret = this.Edit(settings,null,data);

            return GenRet.Msg(this.Msg,"");
        }

        protected override  bool OnBeforEditMaster(EditEventArgs arg){
            bool y = VerifyUniqueForInsert(arg);
            if(!y){
                return false;
            }
            // For an existing record this returns true at once, so StoreCode is left as sent and
            // the base hook is not reached.
            if(!arg.formIsNew)
               return true;

            var code = this.GetNewKey("StoreCode","maxplus",1);
            arg.form["StoreCode"] = code;
            
            return base.OnBeforEditMaster(arg);
        }
        /// <summary>
        /// 验证门店名称是否已存在
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool VerifyUniqueForInsert(EditEventArgs arg){

            string s = "SELECT TOP 1 1 FROM WangPu_Store WHERE StoreName = @0 and StoreCode != @1";
            // Excluding the record's own code lets an edit keep its current name while still
            // catching a clash with any other store.
            var ret = arg.db.Sql(s,arg.form.Value<string>("StoreName"),arg.form.Value<int>("StoreCode")).QuerySingle<int>();

            // The query yields 1 when a row matches, so any positive value means the name is
            // taken.
            if(ret>0){
                var msg = string.Format("对不起,{0}已存在",arg.form.Value<string>("StoreName"));
                this.Msg.Set(MsgType.Error,msg);
                return false;
            }

            return true;
        }
    }
}
