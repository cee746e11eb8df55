// SQL Server stand-in for this machine: plain stand-ins of the ERP's stored procedures that the code EXECs. Each does the
// evident work on the stand-in's tables from its arguments (argument order as the callers pass them).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Procedures
    {
        /// <summary>Runs procedure `name`; returns the query of its result set, or null when it gives none.</summary>
        internal static Tuple<string, SqliteParameter[]> Run(StandInCommand.Runner run, string name, object[] args)
        {
            switch (name.ToUpperInvariant())
            {
                case "PRO_UPDATESPKC": UpdateSpKc(run, args); return null;
                case "PRO_UPDATEXJYH": UpdateXJYH(run, args); return null;
                case "PRO_JZYSYFBILL": JzYsYfBill(run, args); return null;
                case "PRO_CREATETJ": run.NonQuery("DROP TABLE IF EXISTS temp." + TempName(Arg(args, 1))); return null;
                case "PRO_GETGHSYFWLLSZ": SupplierLedger(run, args); return null;
                case "WANGPU_PRO_GETSELLGOODS": SellGoods(run, args); return null;
                case "WANGPU_PRO_GETSELLRECORD": SellRecord(run, args); return null;
                case "PRO_STORALARM": return StorAlarm(run, args);
                case "PRO_GETINVPRICE": return InvPrice(run, args);
                case "PRO_CHECKCOLORUSED": return Used(run, "GG1DM", args);
                case "PRO_CHECKSIZEUSED": return Used(run, "GG2DM", args);
                case "PRO_GETINVINFOFROMINVBAR": return InvInfoFromBar(run, args);
                case "SP_EXECUTESQL": run.TSql(Arg(args, 0)); return null;
                default:
                    throw new NotSupportedException("SQL Server stand-in: procedure " + name + " is not known");
            }
        }

        static string Arg(object[] args, int i)
        {
            return i < args.Length && args[i] != null ? Convert.ToString(args[i], CultureInfo.InvariantCulture) : "";
        }

        static int IntArg(object[] args, int i)
        {
            int v;
            return int.TryParse(Arg(args, i).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        static SqliteParameter P(string name, object value) { return new SqliteParameter(name, StandInParameter.Bind(value)); }

        /// <summary>A table name given as an argument (a bill table, or a ## temp table): checked, then quoted.</summary>
        static string TableName(string name)
        {
            name = name.Trim().Trim('[', ']');
            if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
            if (!Regex.IsMatch(name, @"^#{0,2}\w+$")) throw new ArgumentException("SQL Server stand-in: not a table name: " + name);
            return Catalog.Quote(name);
        }

        static string TempName(string name)
        {
            name = name.Trim();
            return TableName(name.StartsWith("#") ? name : "##" + name);
        }

        static bool HasColumn(StandInCommand.Runner run, string table, string column)
        {
            return Convert.ToInt64(run.Scalar("SELECT COUNT(*) FROM pragma_table_info(@t) WHERE name = @c COLLATE NOCASE",
                P("@t", table.Trim('"')), P("@c", column))) > 0;
        }

        // Lines of the same goods/colour/size match with NULL and '' taken as equal.
        const string SameGoods = "M.SPDM = K.SPDM AND IFNULL(M.GG1DM, '') = IFNULL(K.GG1DM, '') AND IFNULL(M.GG2DM, '') = IFNULL(K.GG2DM, '')";

        static readonly HashSet<string> StockInTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SPJHDMX", "PFTHDMX", "SDTHDMX", "LSTHDMX" };

        /// <summary>(0, mode, detail table, DJBH, CKDM): moves the stock SPKCB of warehouse CKDM by the bill's lines.
        /// Mode 0 puts the quantities in, 1 takes them out, -1 moves them the way the bill kind moves stock.</summary>
        static void UpdateSpKc(StandInCommand.Runner run, object[] args)
        {
            int mode = IntArg(args, 1);
            var table = TableName(Arg(args, 2));
            var djbh = Arg(args, 3);
            var ckdm = Arg(args, 4);
            int sign = mode == 0 ? 1 : mode == 1 ? -1 : StockInTables.Contains(table.Trim('"')) ? 1 : -1;
            var d = P("@__djbh", djbh);
            var c = P("@__ckdm", ckdm);
            run.NonQuery("INSERT INTO SPKCB (CKDM, SPDM, GG1DM, GG2DM, SL) SELECT @__ckdm, M.SPDM, M.GG1DM, M.GG2DM, 0 FROM " + table
                + " M WHERE M.DJBH = @__djbh AND NOT EXISTS (SELECT 1 FROM SPKCB K WHERE K.CKDM = @__ckdm AND " + SameGoods + ")"
                + " GROUP BY M.SPDM, IFNULL(M.GG1DM, ''), IFNULL(M.GG2DM, '')", d, c);
            run.NonQuery("UPDATE SPKCB AS K SET SL = IFNULL(K.SL, 0) + (" + sign + ") * (SELECT SUM(IFNULL(M.SL, 0)) FROM " + table
                + " M WHERE M.DJBH = @__djbh AND " + SameGoods + ") WHERE K.CKDM = @__ckdm AND EXISTS (SELECT 1 FROM " + table
                + " M WHERE M.DJBH = @__djbh AND " + SameGoods + ")", P("@__djbh", djbh), P("@__ckdm", ckdm));
        }

        /// <summary>(voucher DJBH, 1 = receipt XHSKD / 0 = payment JHFKD, 0): recomputes the voucher's amounts from its lines.</summary>
        static void UpdateXJYH(StandInCommand.Runner run, object[] args)
        {
            var head = IntArg(args, 1) == 1 ? "XHSKD" : "JHFKD";
            run.NonQuery("UPDATE " + head + " SET JE = (SELECT IFNULL(SUM(JE), 0) FROM " + head + "MX WHERE DJBH = @__d), JE_1 = (SELECT IFNULL(SUM(JE_1), 0) FROM "
                + head + "MX WHERE DJBH = @__d) WHERE DJBH = @__d", P("@__d", Arg(args, 0)));
        }

        /// <summary>(voucher DJBH, 0 = receivable / 1 = payable, poster, date): posts the voucher's amount into YSYF
        /// (customer SFLX '1' / supplier SFLX '0', JE1 = settled) and marks the voucher posted.</summary>
        static void JzYsYfBill(StandInCommand.Runner run, object[] args)
        {
            bool receivable = IntArg(args, 1) == 0;
            var head = receivable ? "XHSKD" : "JHFKD";
            var sflx = receivable ? "1" : "0";
            var d = Arg(args, 0);
            var t = run.Table("SELECT DM1, IFNULL(JE, 0) AS JE FROM " + head + " WHERE DJBH = @__d", P("@__d", d));
            if (t.Rows.Count == 0) return;
            var dm = t.Rows[0]["DM1"];
            var je = t.Rows[0]["JE"];
            if (run.NonQuery("UPDATE YSYF SET JE1 = IFNULL(JE1, 0) + @__je WHERE DM = @__dm AND SFLX = @__s", P("@__je", je), P("@__dm", dm), P("@__s", sflx)) == 0)
                run.NonQuery("INSERT INTO YSYF (SFLX, DM, JE, JE1, JE2) VALUES (@__s, @__dm, 0, @__je, 0)", P("@__je", je), P("@__dm", dm), P("@__s", sflx));
            var sets = new List<string>();
            if (HasColumn(run, head, "JZ")) sets.Add("JZ = '1'");
            if (HasColumn(run, head, "JZR")) sets.Add("JZR = @__r");
            if (HasColumn(run, head, "JZRQ")) sets.Add("JZRQ = @__q");
            if (sets.Count > 0)
                run.NonQuery("UPDATE " + head + " SET " + string.Join(", ", sets) + " WHERE DJBH = @__d", P("@__d", d), P("@__r", args.ElementAtOrDefault(2)), P("@__q", args.ElementAtOrDefault(3)));
        }

        /// <summary>(GHSDM, date from, date to, …, temp table): the supplier's payable ledger (VW_GHSYFMX) into the temp table:
        /// the opening balance, then one row per document of the period with the running balance.</summary>
        static void SupplierLedger(StandInCommand.Runner run, object[] args)
        {
            var table = TempName(Arg(args, 12));
            run.NonQuery("DROP TABLE IF EXISTS temp." + table);
            run.NonQuery("CREATE TEMP TABLE " + table + " (NOID INTEGER, RQ datetime, DJBH varchar(20), DJMC varchar(50), SL numeric, JE_DEC numeric, "
                + "JE_ADD numeric, JE_JYSK numeric, DJJE numeric, ZJE numeric, QMJE3 numeric)");
            var g = P("@__g", Arg(args, 0));
            run.NonQuery("INSERT INTO " + table + " (NOID, RQ, DJBH, DJMC, SL, JE_DEC, JE_ADD, JE_JYSK, DJJE, ZJE, QMJE3) "
                + "SELECT 0, @__f, '', '期初', 0, 0, 0, 0, 0, 0, IFNULL(SUM(IFNULL(JE1, 0) - IFNULL(JE2, 0)), 0) FROM VW_GHSYFMX "
                + "WHERE GHSDM = @__g AND YS = '1' AND RQ < @__f", g, P("@__f", args.ElementAtOrDefault(1)));
            run.NonQuery("INSERT INTO " + table + " (NOID, RQ, DJBH, DJMC, SL, JE_DEC, JE_ADD, JE_JYSK, DJJE, ZJE, QMJE3) "
                + "SELECT ROW_NUMBER() OVER (ORDER BY RQ, DJXZ), RQ, DJBH, CASE DJXZ WHEN '0' THEN '商品进货单' WHEN '1' THEN '商品退货单' "
                + "WHEN 'A' THEN '应付调整单' WHEN 'B' THEN '进货费用单' ELSE '进货付款单' END, IFNULL(SL, 0), IFNULL(JE2, 0), IFNULL(JE1, 0), IFNULL(JE, 0), IFNULL(JE1, 0), IFNULL(JE1, 0) - IFNULL(JE2, 0), "
                + "(SELECT QMJE3 FROM " + table + " WHERE NOID = 0) + SUM(IFNULL(JE1, 0) - IFNULL(JE2, 0)) OVER (ORDER BY RQ, DJXZ ROWS UNBOUNDED PRECEDING) "
                + "FROM VW_GHSYFMX WHERE GHSDM = @__g AND YS = '1' AND RQ >= @__f AND RQ <= @__t",
                P("@__g", Arg(args, 0)), P("@__f", args.ElementAtOrDefault(1)), P("@__t", args.ElementAtOrDefault(2)));
        }

        static string[] BillTables(string kind)
        {
            return kind.Trim().Equals("PH", StringComparison.OrdinalIgnoreCase) ? new[] { "SDPHD", "SDPHDMX" } : new[] { "PFXHD", "PFXHDMX" };
        }

        /// <summary>The period: a number of days back from today (time=30), or a start date.</summary>
        static string PeriodFilter(string period)
        {
            int days;
            DateTime from;
            if (int.TryParse(period.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out days) && days > 0)
                return " AND H.RQ >= date('now', 'localtime', '-' || @__p || ' days')";
            return DateTime.TryParse(period, CultureInfo.InvariantCulture, DateTimeStyles.None, out from) ? " AND H.RQ >= @__p" : "";
        }

        const string Picture = "(SELECT NAME || '.jpg' FROM SPTPK WHERE SPTPK.SPDM = M.SPDM ORDER BY ID LIMIT 1)";

        /// <summary>(bill kind 'PF'/'PH', temp table, KHDM, QDDM, period): the goods sold to the customer, with quantity,
        /// money and unit price, into the temp table.</summary>
        static void SellGoods(StandInCommand.Runner run, object[] args)
        {
            var t = BillTables(Arg(args, 0));
            var table = TempName(Arg(args, 1));
            run.NonQuery("INSERT INTO " + table + " (GoodsCode, GoodsName, GoodsImage, Quantity, Money, UnitPrice) "
                + "SELECT M.SPDM, MAX(S.SPMC), MAX(" + Picture + "), SUM(IFNULL(M.SL, 0)), SUM(IFNULL(M.JE, 0)), "
                + "CASE WHEN SUM(IFNULL(M.SL, 0)) = 0 THEN 0 ELSE SUM(IFNULL(M.JE, 0)) * 1.0 / SUM(IFNULL(M.SL, 0)) END "
                + "FROM " + t[0] + " H JOIN " + t[1] + " M ON M.DJBH = H.DJBH LEFT JOIN SHANGPIN S ON S.SPDM = M.SPDM "
                + "WHERE H.DM1 = @__k AND (@__q = '' OR H.QDDM = @__q)" + PeriodFilter(Arg(args, 4)) + " GROUP BY M.SPDM",
                P("@__k", Arg(args, 2)), P("@__q", Arg(args, 3)), P("@__p", Arg(args, 4)));
        }

        /// <summary>(bill kind, record type, temp table, KHDM, QDDM, period): the goods sold to the customer with the
        /// last unit price, into the temp table.</summary>
        static void SellRecord(StandInCommand.Runner run, object[] args)
        {
            var t = BillTables(Arg(args, 0));
            var table = TempName(Arg(args, 2));
            run.NonQuery("INSERT INTO " + table + " (GoodsCode, GoodsName, GoodsImage, UnitPrice) "
                + "SELECT M.SPDM, MAX(S.SPMC), MAX(" + Picture + "), "
                + "(SELECT M2.DJ FROM " + t[1] + " M2 JOIN " + t[0] + " H2 ON H2.DJBH = M2.DJBH WHERE M2.SPDM = M.SPDM AND H2.DM1 = @__k ORDER BY H2.RQ DESC LIMIT 1) "
                + "FROM " + t[0] + " H JOIN " + t[1] + " M ON M.DJBH = H.DJBH LEFT JOIN SHANGPIN S ON S.SPDM = M.SPDM "
                + "WHERE H.DM1 = @__k AND (@__q = '' OR H.QDDM = @__q)" + PeriodFilter(Arg(args, 5)) + " GROUP BY M.SPDM ORDER BY MAX(H.RQ) DESC",
                P("@__k", Arg(args, 3)), P("@__q", Arg(args, 4)), P("@__p", Arg(args, 5)));
        }

        /// <summary>(detail table, DJBH, CKDM, RQ, …): the bill's lines that would take the warehouse's stock below zero.</summary>
        static Tuple<string, SqliteParameter[]> StorAlarm(StandInCommand.Runner run, object[] args)
        {
            var table = TableName(Arg(args, 0));
            var sql = "SELECT M.SPDM, M.GG1DM, M.GG2DM, SUM(IFNULL(M.SL, 0)) AS SL, "
                      + "IFNULL((SELECT SUM(K.SL) FROM SPKCB K WHERE K.CKDM = @__c AND " + SameGoods + "), 0) AS KCSL "
                      + "FROM " + table + " M WHERE M.DJBH = @__d GROUP BY M.SPDM, M.GG1DM, M.GG2DM HAVING KCSL - SUM(IFNULL(M.SL, 0)) < 0";
            return Tuple.Create(sql, new[] { P("@__d", Arg(args, 1)), P("@__c", Arg(args, 2)) });
        }

        static readonly string[] PriceColumns = { "BZSJ", "SJ1", "SJ2", "SJ3", "SJ4", "SJ5", "BZJJ", "JJ1", "JJ2" };

        /// <summary>(QDDM, KHDM, date, SPDM, price kind, rebate, adjust flag): the goods' price of that kind (a SHANGPIN
        /// price column, else BZSJ) with the rebate: fRPrice, fRRebate, FRZHJ (price after rebate).</summary>
        static Tuple<string, SqliteParameter[]> InvPrice(StandInCommand.Runner run, object[] args)
        {
            var kind = Arg(args, 4).Trim();
            var column = PriceColumns.FirstOrDefault(c => c.Equals(kind, StringComparison.OrdinalIgnoreCase)) ?? "BZSJ";
            decimal rebate;
            if (!decimal.TryParse(Arg(args, 5), NumberStyles.Number, CultureInfo.InvariantCulture, out rebate) || rebate <= 0) rebate = 1;
            var sql = "SELECT CAST(IFNULL(" + column + ", 0) AS REAL) AS fRPrice, @__r AS fRRebate, round(IFNULL(" + column + ", 0) * @__r, 2) AS FRZHJ "
                      + "FROM SHANGPIN WHERE SPDM = @__s";
            return Tuple.Create(sql, new[] { P("@__s", Arg(args, 3)), P("@__r", rebate) });
        }

        /// <summary>(SPDM, GG1DM or GG2DM): how many bill lines and stock rows use the colour/size.</summary>
        static Tuple<string, SqliteParameter[]> Used(StandInCommand.Runner run, string column, object[] args)
        {
            var tables = run.Table("SELECT m.name FROM sqlite_master m WHERE m.type = 'table' "
                + "AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) p WHERE p.name = 'SPDM' COLLATE NOCASE) "
                + "AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) p WHERE p.name = '" + column + "' COLLATE NOCASE) "
                + "AND (EXISTS (SELECT 1 FROM pragma_table_info(m.name) p WHERE p.name = 'DJBH' COLLATE NOCASE) OR m.name = 'SPKCB' COLLATE NOCASE)");
            var parts = tables.Rows.Cast<DataRow>().Select(r => "(SELECT COUNT(*) FROM " + Catalog.Quote((string)r[0]) + " WHERE SPDM = @__s AND " + column + " = @__g)").ToList();
            var sql = "SELECT " + (parts.Count == 0 ? "0" : string.Join(" + ", parts)) + " AS Result";
            return Tuple.Create(sql, new[] { P("@__s", Arg(args, 0)), P("@__g", Arg(args, 1)) });
        }

        /// <summary>(barcode, MODE, MINLEN, MAXLEN, SEPA, LASTDEF, then P, L, D, F, C of six fields): cuts the barcode by the
        /// rule (MODE 0: field F at position P with length L; otherwise: part P of the text split by SEPA) into goods (F 1),
        /// colour (F 2) and size (F 3) codes; iReturnInfo 0 when the goods exist in SHANGPIN.</summary>
        static Tuple<string, SqliteParameter[]> InvInfoFromBar(StandInCommand.Runner run, object[] args)
        {
            var bar = Arg(args, 0).Trim();
            int mode = IntArg(args, 1), min = IntArg(args, 2), max = IntArg(args, 3);
            var sepa = Arg(args, 4);
            var codes = new Dictionary<int, string>();
            bool ok = bar.Length > 0 && (min <= 0 || bar.Length >= min) && (max <= 0 || bar.Length <= max);
            var parts = mode != 0 && sepa.Length > 0 ? bar.Split(new[] { sepa }, StringSplitOptions.None) : null;
            for (int f = 0; ok && f < 6; f++)
            {
                int b = 6 + f * 5;
                int pos = IntArg(args, b), len = IntArg(args, b + 1), field = FieldKind(Arg(args, b + 3));
                if (field == 0) continue;
                string value;
                if (parts != null) value = pos >= 1 && pos <= parts.Length ? parts[pos - 1] : null;
                else if (pos >= 1 && pos - 1 < bar.Length) value = len > 0 ? bar.Substring(pos - 1, Math.Min(len, bar.Length - pos + 1)) : bar.Substring(pos - 1);
                else value = null;
                if (value == null) ok = false; else codes[field] = value.Trim();
            }
            string goods, colour, size;
            codes.TryGetValue(1, out goods);
            codes.TryGetValue(2, out colour);
            codes.TryGetValue(3, out size);
            if (ok && !string.IsNullOrEmpty(goods))
                ok = Convert.ToInt64(run.Scalar("SELECT COUNT(*) FROM SHANGPIN WHERE SPDM = @__s", P("@__s", goods))) > 0;
            else ok = false;
            var sql = "SELECT @__r AS iReturnInfo, @__s AS vInvCode, @__c AS vColorCode, @__z AS vSizeCode";
            return Tuple.Create(sql, new[] { P("@__r", ok ? 0 : -1), P("@__s", ok ? goods : ""), P("@__c", ok ? colour ?? "" : ""), P("@__z", ok ? size ?? "" : "") });
        }

        static int FieldKind(string f)
        {
            switch (f.Trim().ToUpperInvariant())
            {
                case "1": case "SPDM": return 1;
                case "2": case "GG1DM": return 2;
                case "3": case "GG2DM": return 3;
                default: return 0;
            }
        }
    }
}
