/*
 * Empty ServiceBase subclass for YuanGong; it adds no members.
 */
using Bralalia.Core;
using Bralalia.Data;

namespace API.Web.Models
{
    public class YuanGongService : ServiceBase<YuanGong>
    {
    }
}
