namespace API.Web.Models
{
    using Bralalia.Core;
    using System;

    /// <summary>
    /// Device record keyed by DeviceID; the dates stay null until they are set.
    /// </summary>
    public class DeviceInfo : ModelBase
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        [PrimaryKey]
        public string DeviceID { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public int StoreCode { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string StoreName { get; set; }
        /// <summary>
        /// 使用人
        /// </summary>
        public string UsePerson { get; set; }
        /// <summary>
        /// 最后使用日期
        /// </summary>
        public Nullable<DateTime> UseDate { get; set; }
        /// <summary>
        /// 注册日期
        /// </summary>
        public Nullable<DateTime> RegDate { get; set; }
    }
}
