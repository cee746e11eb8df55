/*
 * Saves parameter settings: Edit(JObject) sends the JSON to the base Edit, guided by an XML
 * description of the WangPu_ParamSetting table keyed by ID. ParamSetting holds the integer setting
 * fields.
 */
using Bralalia.Core;
using Bralalia.Data;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{

	public class ParamSettingService : ServiceBase<ParamSetting>
	{
        //json
        public new dynamic Edit(JObject data)
        {
            // The query selects "top 1 1" from WangPu_ParamSetting, filtered by ID with an equal
            // match. The base Edit uses this description for the row it edits.
            string xml = @"<settings>
                            <select>
                                top 1 1
                            </select>
                            <table>WangPu_ParamSetting</table>
                            <where>
                                <field name='ID' cp='equal'></field>
                            </where>
                          </settings>";
            RequestWrapper request = RequestWrapper.Instance().LoadSettingXmlString(xml);
            // The count returned by the base Edit is not used; the caller gets the service's Msg
            // instead.
            int result = Edit(request, null, data);
            // The reply is built only from Msg, whatever the base Edit set it to.
            return GenRet.Msg(Msg);
        }

        protected override void OnAfterEdit(EditEventArgs arg)
        {
            
		}
	}


	public class ParamSetting : ModelBase
	{
		public int ID { get; set; }
		public int AutoJZForPH { get; set; }
		public int AutoJZForPF { get; set; }
		public int AutoJZForYSK { get; set; }
		public int UseWxPay { get; set; }
		public int AutoCodeForColor { get; set; }
		public int AutoCodeForCustomer { get; set; }
		public int OrderDetailsFoldingShow { get; set; }
		public int ClosePrintAlert { get; set; }
		public int EnablePFXHD { get; set; }
		public int EnableSKForPFJRD { get; set; }
		public int UseBarCodeScan { get; set; }
		public int EnableDJVerify { get; set; }
		public int EnablePFJRDAutoToPF { get; set; }
		public int VerifyCreditLine { get; set; }
		public int UseFourCashier { get; set; }
		public int AutoUpdate { get; set; }
		public int FColorWidth { get; set; }
		public int AlertSettlement { get; set; }
	}
}
