/*
 * Two-string model with no property marked [PrimaryKey], unlike QuDao.
 */
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    public class QuYu : ModelBase
    {
        public string QYDM { get; set; }
        public string QYMC { get; set; }
    }
}
