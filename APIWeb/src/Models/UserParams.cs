using Bralalia.Core;

namespace API.Web.Models
{
    public class UserParamsService : ServiceBase<UserParams>
    {
    }

    /// <summary>
    /// 用户参数: 0 means the user is limited to the rows listed in the matching User* table.
    /// </summary>
    public class UserParams : ModelBase
    {
        public int AllAreas { get; set; }
        public int AllChannels { get; set; }
        public int AllBreeds { get; set; }
        public int AllStocks { get; set; }
        public int AllCustomers { get; set; }
        public int AllVendors { get; set; }
        public int StocksBrowse { get; set; }
        public int StocksBrowseAnalyse { get; set; }
        public int OnlyEditSelfBill { get; set; }
        public string vDefine3 { get; set; }
    }
}
