using System.Web.Http;

namespace API.Web.Controllers
{
    /// <summary>
    /// 报表API控制器
    /// </summary>
    public partial class ReportApiController : ApiController
    {
    }
}
