/*
 * Builds the eight price tiers (three purchase, five sales), each with a type flag, code, ordinal
 * value and enable flag, for one user or for everyone. It then replaces each tier's default label
 * with a display name read from the Main table row whose ID is "0". The per-user overload reads
 * its enable flags from the user's UserPrice row, while the parameterless overload enables every
 * tier. Both overloads call GetPriceName, which maps the eight SPJMC columns to the same tier
 * codes by position.
 */
using Bralalia.Core;
using Bralalia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace API.Web.Models
{
    /// <summary>
    /// 价格体系
    /// </summary>
    [Module("Bus")]
    public class UserPriceService : ServiceBase<ModelBase>
    {
        /// <summary>
        /// 获取激活的用户价格
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public List<UserPrice> GetUserPrice(string userCode)
        {
            var result = new List<UserPrice>();
            // The flag columns are aliased to the tier codes, so the dynamic result exposes them
            // as BZJJ, JJ1 and so on, which the lines below read by name.
            var parm = ParamQuery.Instance().Select("UserPrice.bBZJJ as BZJJ, UserPrice.bJJ1 as JJ1, UserPrice.bJJ2 as JJ2, UserPrice.bBZSJ as BZSJ, UserPrice.bSJ1 as SJ1, UserPrice.bSJ2 as SJ2, UserPrice.bSJ3 as SJ3, UserPrice.bSJ4 as SJ4, UserPrice.bCBJ as CBJ")
                .From("UserPrice").AndWhere("vUserCode", userCode);
            var datas = GetDynamic(parm);
            // A user with no UserPrice row gets an empty list, not eight disabled tiers.
            if (datas == null)
            {
                return result;
            }

            // PriceType 0 marks purchase tiers and 1 marks sales tiers, and Value is the ordinal
            // from 0 to 7 across all eight. GConvert.To falls back to 0, so a flag that is null or
            // cannot be converted leaves the tier disabled.
            result.Add(new UserPrice { PriceType = 0, Code = "BZJJ", Name = "标准进价", Value = 0, Enable = GConvert.To<int>(datas.BZJJ, 0) });
            result.Add(new UserPrice { PriceType = 0, Code = "JJ1", Name = "进价1", Value = 1, Enable = GConvert.To<int>(datas.JJ1, 0) });
            result.Add(new UserPrice { PriceType = 0, Code = "JJ2", Name = "进价2", Value = 2, Enable = GConvert.To<int>(datas.JJ2, 0) });
            result.Add(new UserPrice { PriceType = 1, Code = "BZSJ", Name = "标准售价", Value = 3, Enable = GConvert.To<int>(datas.BZSJ, 0) });
            result.Add(new UserPrice { PriceType = 1, Code = "SJ1", Name = "售价1", Value = 4, Enable = GConvert.To<int>(datas.SJ1, 0) });
            result.Add(new UserPrice { PriceType = 1, Code = "SJ2", Name = "售价2", Value = 5, Enable = GConvert.To<int>(datas.SJ2, 0) });
            result.Add(new UserPrice { PriceType = 1, Code = "SJ3", Name = "售价3", Value = 6, Enable = GConvert.To<int>(datas.SJ3, 0) });
            result.Add(new UserPrice { PriceType = 1, Code = "SJ4", Name = "售价4", Value = 7, Enable = GConvert.To<int>(datas.SJ4, 0) });
            // GetPriceName returns an entry for every tier code, so each default label below is
            // overwritten, even when the stored name is null.
            var priceNames = GetPriceName();
            foreach (var price in result)
            {
                // Tiers are matched on Code alone, and FirstOrDefault takes the first entry if a
                // code appears twice.
                var pn = priceNames.Where(r => r.Code.Equals(price.Code)).FirstOrDefault();
                if (pn != null)
                {
                    price.Name = pn.Name;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取所有价格体系
        /// </summary>
        /// <returns></returns>
        public List<UserPrice> GetUserPrice()
        {
            var result = new List<UserPrice>();
            // These are the same tiers and ordinals as the per-user overload, but Enable is fixed
            // at 1, so every tier counts as active.
            result.Add(new UserPrice { PriceType = 0, Code = "BZJJ", Name = "标准进价", Value = 0, Enable = 1 });
            result.Add(new UserPrice { PriceType = 0, Code = "JJ1", Name = "进价1", Value = 1, Enable = 1 });
            result.Add(new UserPrice { PriceType = 0, Code = "JJ2", Name = "进价2", Value = 2, Enable = 1 });
            result.Add(new UserPrice { PriceType = 1, Code = "BZSJ", Name = "标准售价", Value = 3, Enable = 1 });
            result.Add(new UserPrice { PriceType = 1, Code = "SJ1", Name = "售价1", Value = 4, Enable = 1 });
            result.Add(new UserPrice { PriceType = 1, Code = "SJ2", Name = "售价2", Value = 5, Enable = 1 });
            result.Add(new UserPrice { PriceType = 1, Code = "SJ3", Name = "售价3", Value = 6, Enable = 1 });
            result.Add(new UserPrice { PriceType = 1, Code = "SJ4", Name = "售价4", Value = 7, Enable = 1 });

            var priceNames = GetPriceName();
            foreach (var price in result)
            {
                var pn = priceNames.Where(r => r.Code.Equals(price.Code)).FirstOrDefault();
                if (pn != null)
                {
                    price.Name = pn.Name;
                }
            }
            return result;

        }

        /// <summary>
        /// 获取价格体系名称
        /// </summary>
        /// <returns></returns>
        public List<PriceName> GetPriceName()
        {
            var result = new List<PriceName>();
            // SPJMC1 through SPJMC8 map by position to BZJJ, JJ1, JJ2, BZSJ, SJ1, SJ2, SJ3 and
            // SJ4, so reordering either the columns or the Add calls pairs names with the wrong
            // tiers.
            var parm = ParamQuery.Instance().Select("SPJMC1,SPJMC2,SPJMC3,SPJMC4,SPJMC5,SPJMC6,SPJMC7,SPJMC8")
                .From("Main").AndWhere("ID", "0");
            var m = GetDynamic(parm);
            // Each Name is taken directly from the column, so an empty or null column yields an
            // empty or null label for that tier.
            result.Add(new PriceName { Code = "BZJJ", Name = m.SPJMC1 });
            result.Add(new PriceName { Code = "JJ1", Name = m.SPJMC2 });
            result.Add(new PriceName { Code = "JJ2", Name = m.SPJMC3 });
            result.Add(new PriceName { Code = "BZSJ", Name = m.SPJMC4 });
            result.Add(new PriceName { Code = "SJ1", Name = m.SPJMC5 });
            result.Add(new PriceName { Code = "SJ2", Name = m.SPJMC6 });
            result.Add(new PriceName { Code = "SJ3", Name = m.SPJMC7 });
            result.Add(new PriceName { Code = "SJ4", Name = m.SPJMC8 });
            return result;
        }
    }
}
