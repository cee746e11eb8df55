/*
 * Two plain data shapes: UserPrice adds integer type, value and enable fields plus code and name
 * to ModelBase; PriceName pairs a code with a name.
 */
using Bralalia.Core;
namespace API.Web.Models
{
    public class UserPrice:ModelBase
    {
        public int PriceType { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int Value { get; set; }
        public int Enable { get; set; }
    }
    public class PriceName
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
