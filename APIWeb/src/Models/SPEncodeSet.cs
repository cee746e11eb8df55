/*
 * Generates a new product code from settings row ID 0 and the attribute values sent as JSON.
 * GetNewKey appends the prefix and up to six attribute parts in a fixed order, each cut or padded
 * by SubAndPaddingString. When a running-number part is configured, it reads and increments a
 * counter kept in SPENCODESETLSH for each combination of those attribute values. SPEncodeSet and
 * SPEncodeSetLSH are the rows read from those two tables.
 */
using System.Web;
using Bralalia.Core;
using Bralalia.Data;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    public class SPEncodeSetService : ServiceBase<SPEncodeSet>
    {
        /// <summary>
        /// The lock is static, so one lock is shared by every service instance in the process. It
        /// serializes the counter read and increment for callers within this process.
        /// </summary>
        private static readonly object lshLock = new object();

        /// <summary>
        /// 获取新的商品编码
        /// </summary>
        public string GetNewKey(JObject data)
        {
            string key = "";

            //获取商品编码设置
            string sql = @"SELECT ID,QZF,SX1,SX2,SX3,SX4,LSH,L1,L2,L3,L4,L5,L6,D1,D2,D3,D4,D5,D6,
                                    BYZD1,BYZD2,BYZD3,BYZD4,BYZD5,BYZD6,BYZD7,BYZD8,BYZD9,BYZD10,
                                    BYZD11,BYZD12,BYZD13,BYZD14,BYZD15,BYZD16,BYZD17,BYZD18,BYZD19,BYZD20,SX7,SX8,L7,L8,D7,D8 
                        FROM SPENCODESET 
                        WHERE ID=@0 ";
            SPEncodeSet m = db.Sql(sql, "0").QuerySingle<SPEncodeSet>();

            string s1 = "";
            string s2 = "";
            string s3 = "";
            string s4 = "";
            string s7 = "";
            string s8 = "";
            // This settings value is the starting running number, used only when the attribute
            // combination has no counter row yet.
            int lsh = m.LSH;

            // A part is added only when its length is positive. Example: QZF "SP" with L1 = 2
            // gives "SP"; SX1 = 0, FJSX1 "A1", L2 = 3 and D2 = 1 add "0A1"; running number 7 with
            // L6 = 4 and D6 = 1 adds "0007", giving "SP0A10007".
            if (m.L1 > 0)
                key = key + SubAndPaddingString(m.QZF, m.L1, m.D1);
            
            if (m.L2 > 0)
            {
                // SX values are zero-based, so SX1 = 0 reads the JSON key "FJSX1".
                s1 = data.Value<string>("FJSX" + (m.SX1 + 1));
                key = key + SubAndPaddingString(s1, m.L2, m.D2);
            }
            if (m.L3 > 0)
            {
                s2 = data.Value<string>("FJSX" + (m.SX2 + 1));
                key = key + SubAndPaddingString(s2, m.L3, m.D3);
            }
            if (m.L4 > 0)
            {
                s3 = data.Value<string>("FJSX" + (m.SX3 + 1));
                key = key + SubAndPaddingString(s3, m.L4, m.D4);
            }
            if (m.L5 > 0)
            {
                s4 = data.Value<string>("FJSX" + (m.SX4 + 1));
                key = key + SubAndPaddingString(s4, m.L5, m.D5);
            }

            // The SX7 and SX8 parts follow the SX1 to SX4 parts, and the running-number part is
            // appended after all of them.
            if (m.L7 > 0)
            {
                s7 = data.Value<string>("FJSX" + (m.SX7 + 1));
                key = key + SubAndPaddingString(s7, m.L7, m.D7);
            }
            if (m.L8 > 0)
            {
                s8 = data.Value<string>("FJSX" + (m.SX8 + 1));
                key = key + SubAndPaddingString(s8, m.L8, m.D8);
            }

            if (m.L6 > 0)
            {
                lock (lshLock)
                {
                    //当前流水号
                    sql = "SELECT LSH FROM SPENCODESETLSH WHERE SX1=@0 And SX2=@1 And SX3=@2 And SX4=@3 and SX7=@4 and SX8=@5";
                    // s1 to s4, s7 and s8 stay "" for disabled parts, so the counter is keyed by
                    // the six values exactly as used.
                    SPEncodeSetLSH LSH = db.Sql(sql, s1, s2, s3, s4,s7,s8).QuerySingle<SPEncodeSetLSH>();
                    // With no row, the key uses the settings value, and that value plus one is
                    // stored. Otherwise the key uses the value read before the increment, so the
                    // next call gets the following number.
                    if (LSH == null)
                    {
                        sql = "INSERT INTO SPENCODESETLSH(SX1,SX2,SX3,SX4,SX7,SX8,LSH) VALUES(@0,@1,@2,@3,@4,@5,@6)";
                        db.Sql(sql, s1, s2, s3, s4, s7, s8, lsh + 1).Execute();
                    }
                    else
                    {
                        sql = "UPDATE SPENCODESETLSH set LSH=Isnull(LSH,0)+1  Where SX1=@0 And SX2=@1 And SX3=@2 And SX4=@3 and SX7=@4 and SX8=@5 ";
                        db.Sql(sql, s1, s2, s3, s4, s7, s8).Execute();

                        lsh =LSH.LSH;
                    }

                    key = key + SubAndPaddingString(lsh.ToString(), m.L6, m.D6);				
                    // The next number is also written to BYZD19 of settings row ID 0.
                    sql = "UPDATE SPENCODESET set BYZD19 =@0 WHERE ID=@1 ";
                    db.Sql(sql, lsh + 1, 0).Execute();
                }
            }

            return key;
        }


        //字符串截取
        private string SubAndPaddingString(string value, int len, int rule)
        {
            string s = value ?? "";
            // A value that is too long keeps its rightmost len characters ("12345" with len 3
            // gives "345"). A short value is padded with '0' only when rule is 1 ("7" gives "007",
            // otherwise "7"). Null counts as "".
            if (s.Length >= len)
                s = s.Substring(s.Length - len, len);
            else
            {
                if (rule == 1)
                    s = s.PadLeft(len, '0');
            }
            return s;
        }
    }

    /// <summary>
    /// Holds one counter row per attribute combination. GetNewKey's lookup selects only LSH.
    /// </summary>
    public class SPEncodeSetLSH : ModelBase
    {
        public string SX1 { get; set; }
        public string SX2 { get; set; }
        public string SX3 { get; set; }
        public string SX4 { get; set; }
        public string SX7 { get; set; }
        public string SX8 { get; set; }
        public int LSH { get; set; }
        public double BYZD1 { get; set; }


    }

    /// <summary>
    /// 商品编码设置: QZF prefix, L1..L8 lengths of the parts, D1..D8 padding rule of each part (1 = pad
    /// with zeros), SX1..SX4/SX7/SX8 the attribute (FJSX) index of each part, LSH the running number.
    /// </summary>
    public class SPEncodeSet : ModelBase
    {
        public string QZF { get; set; }
        public int LSH { get; set; }
        public int SX1 { get; set; }
        public int SX2 { get; set; }
        public int SX3 { get; set; }
        public int SX4 { get; set; }
        public int SX7 { get; set; }
        public int SX8 { get; set; }
        public int L1 { get; set; }
        public int L2 { get; set; }
        public int L3 { get; set; }
        public int L4 { get; set; }
        public int L5 { get; set; }
        public int L6 { get; set; }
        public int L7 { get; set; }
        public int L8 { get; set; }
        public int D1 { get; set; }
        public int D2 { get; set; }
        public int D3 { get; set; }
        public int D4 { get; set; }
        public int D5 { get; set; }
        public int D6 { get; set; }
        public int D7 { get; set; }
        public int D8 { get; set; }
    }
}
