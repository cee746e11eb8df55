/*
 * Plain data holders: ColorAndSize pairs GPDM and GPMC with a selectGroup list of ColorAndSizeMX
 * entries, each holding one GGDM and GGMC pair.
 */
using System.Collections.Generic;
using System.Web;
using Bralalia.Core;
using Bralalia.Data;
namespace API.Web.Models
{
    /// <summary>
    /// 单个品种的颜色和尺码分组
    /// </summary>
    public class ColorAndSize
    {
        public string GPDM { get; set; }

        public string GPMC { get; set; }

        public List<ColorAndSizeMX> selectGroup { get; set; } 
    }

    public class ColorAndSizeMX
    {
        public string GGDM { get; set; }
        public string GGMC { get; set; }
    }
}
