using System.Web.Http;

namespace API.Web.Controllers
{
    public partial class BillShareApiController : System.Web.Http.ApiController
    {
    }
}
