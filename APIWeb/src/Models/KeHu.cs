/*
 * Record model for the KeHu table that KeHuService saves, keyed by the string KHDM.
 */
using Bralalia.Core;
using System;

namespace API.Web.Models
{
    public class KeHu: ModelBase
    {
        /// <summary>
        /// KeHuService looks records up by KHDM, copies it into MRCK when XZDM is 2, and uses it as
        /// CKDM of the matching CangKu row.
        /// </summary>
        [PrimaryKey]
        public string KHDM { get; set; }
        public string KHMC { get; set; }
        /// <summary>
        /// When ZJF is empty on save, the service fills it from KHMC through ConvertPinYin.
        /// </summary>
        public string ZJF { get; set; }
        public string XZDM { get; set; }
        public string QDDM { get; set; }
        public string LBDM { get; set; }
        public string QYDM { get; set; }
        public string YGDM { get; set; }
        public string BYZD5 { get; set; }
        public string MRCK { get; set; }
        public string MRFHCK { get; set; }
        public string JGSD { get; set; }
        public decimal? ZK { get; set; }
        public string JSXZ { get; set; }
        public string BYZD1 { get; set; }
        public string BYZD2 { get; set; }
        public string BYZD3 { get; set; }
        public string BYZD4 { get; set; }
        public string BYZD6 { get; set; }
        public string BYZD7 { get; set; }
        public string cDefine7 { get; set; }
        public string YSJCKZ { get; set; }
        public string LXR { get; set; }
        public string SJ { get; set; }
        public string DZ { get; set; }
        public string DH1 { get; set; }
        /// <summary>
        /// BYZD14, BYZD15 and BYZD16 are set to the current date only for new records, and BYZD14
        /// is copied into CangKu.DtYjRq.
        /// </summary>
        public DateTime? BYZD14 { get; set; }
        public DateTime? BYZD15 { get; set; }
        public DateTime? BYZD16 { get; set; }
        public string TZSY { get; set; }
        public string BZ { get; set; }
    }
}
