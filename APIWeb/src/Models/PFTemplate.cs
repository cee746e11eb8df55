using Bralalia.Core;
using System.Web;

namespace API.Web.Models
{
    /// <summary>
    /// 小票模板
    /// WangPu_PFTemplate
    /// </summary>
    public class PFTemplate : ModelBase
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        [PrimaryKey]
        public int ID { set; get; }
        /// <summary>
        /// 小票抬头
        /// </summary>
        public string Title { get; set; } 
        

        /// <summary>
        /// 客服热线
        /// </summary>
        public string Mobile { get; set; } 
       

        /// <summary>
        /// 客服电话
        /// </summary>
        public string TelPhone { get; set; } 
         

        /// <summary>
        /// 微信公众号
        /// </summary>
        public string WeChatID { get; set; } 
        
        /// <summary>
        /// 店铺地址
        /// </summary>
        public string Address { get; set; } 
        
        /// <summary>
        /// 户名1
        /// </summary>
        public string AccountName1 { get; set; } 
        
        /// <summary>
        /// 账号1
        /// </summary>
        public string AccountNumber1 { get; set; } 
          
        /// <summary>
        /// 户名2
        /// </summary>
        public string AccountName2 { get; set; } 
        
        /// <summary>
        /// 账号2
        /// </summary>
        public string AccountNumber2 { get; set; } 
         
        /// <summary>
        /// 户名3
        /// </summary>
        public string AccountName3 { get; set; } 
         
        /// <summary>
        /// 账号3
        /// </summary>
        public string AccountNumber3 { get; set; } 
          
        /// <summary>
        /// 户名4
        /// </summary>
        public string AccountName4 { get; set; } 
         
        /// <summary>
        /// 账号4
        /// </summary>
        public string AccountNumber4 { get; set; } 
          
        /// <summary>
        /// 户名5
        /// </summary>
        public string AccountName5 { get; set; } 
         
        /// <summary>
        /// 账号5
        /// </summary>
        public string AccountNumber5 { get; set; } 
         
        /// <summary>
        /// 户名6
        /// </summary>
        public string AccountName6 { get; set; } 
         
        /// <summary>
        /// 账号6
        /// </summary>
        public string AccountNumber6 { get; set; } 

        /// <summary>
        /// 描述
        /// </summary>
        public string Describe { get; set; } 
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }
    }
}
