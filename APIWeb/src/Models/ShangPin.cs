/*
 * Row model keyed by SPDM. Numeric and date fields are nullable, so an empty database value stays
 * null instead of becoming zero or a default date. The FJSX1 to FJSX10 names are the same as the
 * JSON keys that SPEncodeSetService.GetNewKey reads when building a code.
 */
using System;
using Bralalia.Core;
using Bralalia.Data;


namespace API.Web.Models
{
    public class ShangPin : ModelBase
    {
        public int? iDefine1 { get; set; }
        /// <summary>
        /// SPDM is the only property marked [PrimaryKey].
        /// </summary>
        [PrimaryKey]
        public string SPDM { get; set; }
        public string SPMC { get; set; }
        public string ZJF { get; set; }
        public string SPBM { get; set; }
        public string DWMC { get; set; }
        /// <summary>
        /// GetNewKey reads the key FJSX(SX + 1), so SX values 0 to 9 correspond to these ten names.
        /// </summary>
        public string FJSX1 { get; set; }
        public string FJSX2 { get; set; }
        public string FJSX3 { get; set; }
        public string FJSX4 { get; set; }
        public string FJSX5 { get; set; }
        public string FJSX6 { get; set; }
        public string FJSX7 { get; set; }
        public string FJSX8 { get; set; }
        public string FJSX9 { get; set; }
        public string FJSX10 { get; set; }
        /// <summary>
        /// Amounts use decimal?, which stores exact base-10 values without binary rounding; null
        /// means no value was stored.
        /// </summary>
        public decimal? BZJJ { get; set; }
        public decimal? JJ1 { get; set; }
        public decimal? JJ2 { get; set; }

        public decimal? BZSJ { get; set; }
        public decimal? SJ1 { get; set; }
        public decimal? SJ2 { get; set; }
        public decimal? SJ3 { get; set; }
        public decimal? SJ4 { get; set; }
        public decimal? SJ5 { get; set; }
        public decimal? CBJE { get; set; }
        public string PIC { get; set; }

        public string BZDW { get; set; }
        public int? BZSL { get; set; }
        public string SPTM { get; set; }
        //库存数量
        public decimal? KCSL { get; set; }
        public string BYZD1 { get; set; }
        public string BYZD2 { get; set; }
        public string BYZD3 { get; set; }

        public int? BYZD8 { get; set; }
        public int? BYZD9 { get; set; }
        public int? BYZD10 { get; set; }

        public string BYZD16 { get; set; }
        public string BYZD17 { get; set; }

        /// <summary>
        /// A BYZD slot's type depends on its number: BYZD11 to BYZD13 are decimals, BYZD1 to BYZD3
        /// and BYZD16/17 strings, BYZD8 to BYZD10 ints.
        /// </summary>
        public decimal? BYZD11 { get; set; }
        public decimal? BYZD12 { get; set; }
        public decimal? BYZD13 { get; set; }

        public decimal? fDefine1 { get; set; }
        public decimal? fDefine2 { get; set; }


        public DateTime? dtDefine1 { get; set; }
        public DateTime? dtDefine2 { get; set; }

        public string vDefine5 { get; set; }
        public string cDefine1 { get; set; }
        public string cDefine2 { get; set; }

        public DateTime? BYZD14 { get; set; }
        public string vDefine9 { get; set; }
        public DateTime? BYZD15 { get; set; }
        public string vDefine10 { get; set; }

        //投资收益比例
        public string TZSY { get; set; }
        //保质期
        public string BZHU { get; set; }

    }




}
