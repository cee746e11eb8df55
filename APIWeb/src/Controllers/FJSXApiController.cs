/*
 * Exposes Web API actions over ten tables, FJSX1 to FJSX10, in two groups: incremental reads of
 * rows changed since a timestamp the caller gives, and edits passed on to a per-table service.
 * Each read action builds an XML query description naming the columns, the table, the default
 * ordering and one filter. It loads that description into the incoming RequestWrapper, turns the
 * request into a ParamQuery, gets a paged dynamic list from a new FJSXService and wraps it with
 * GenRet.Success and a label. Each edit action hands its dynamic request to the matching
 * FJSXnService and returns Edit's result unchanged. The controller has no fields, so no state is
 * shared between actions or calls.
 */
using Bralalia.Core;
using API.Web.Models;
using Bralalia.Utils;
using System.Net.Http;
using System.Web.Http;

namespace API.Web.Controllers
{
    /// <summary>
    /// Every action creates its own service object per call, so nothing carries over from one
    /// request to the next.
    /// </summary>
    public class FJSXApiController : ApiController
    {
        /// <summary>
        /// Reads FJSX1 rows whose LastChanged, cast to bigint, is at least the request's
        /// lasttimestamp value, oldest change first, with paging left to GetDynamicListWithPaging.
        /// </summary>
        public object GetDifferenceForFJSX1(RequestWrapper request)
        {
            // TZSY and BZ wrap BYZD5 and BYZD1 in ISNULL, so a NULL in the table comes back as an
            // empty string. LastTimeStamp returns the same bigint the filter compares against. For
            // example, with lasttimestamp 1000 and rows at 999, 1000 and 1005, the rows at 1000
            // and 1005 come back in that order. Because the comparison is greaterequal, a caller
            // that passes back the largest LastTimeStamp it received gets that row again.
            string settings = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                SXDM,SXMC,ISNULL(BYZD5, '') AS TZSY,ISNULL(BYZD1,'') AS BZ,CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                FJSX1
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterequal' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            // The settings go into the request before ToParamQuery runs, so the query is built
            // after this method's columns, table and filter are in place.
            request.LoadSettingXmlString(settings);
            ParamQuery query = request.ToParamQuery();

            // One FJSXService class serves all ten reads; the table is chosen only by the from
            // element in the settings, not by the service.
            FJSXService porvider = new FJSXService();
            var data = porvider.GetDynamicListWithPaging(query);

            // The data goes back inside GenRet.Success with a label. Apart from the table name,
            // this label is the only thing that differs between the ten read methods.
            return GenRet.Success("品牌差异下载", data);

        }
        /// <summary>
        /// Same incremental read as GetDifferenceForFJSX1, over FJSX2. Each read method holds its
        /// own copy of the settings, so a change to the columns or the filter has to be made in all
        /// ten.
        /// </summary>
        public object GetDifferenceForFJSX2(RequestWrapper request)
        {
            string settings = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                SXDM,SXMC,ISNULL(BYZD5, '') AS TZSY,ISNULL(BYZD1,'') AS BZ,CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                FJSX2
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterequal' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settings);
            ParamQuery query = request.ToParamQuery();

            FJSXService porvider = new FJSXService();
            var data = porvider.GetDynamicListWithPaging(query);

            return GenRet.Success("大类差异下载", data);

        }
        /// <summary>
        /// Incremental read over FJSX3, with the same columns, ordering and inclusive timestamp
        /// filter as the other reads.
        /// </summary>
        public object GetDifferenceForFJSX3(RequestWrapper request)
        {
            string settings = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                SXDM,SXMC,ISNULL(BYZD5, '') AS TZSY,ISNULL(BYZD1,'') AS BZ,CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                FJSX3
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterequal' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settings);
            ParamQuery query = request.ToParamQuery();

            FJSXService porvider = new FJSXService();
            var data = porvider.GetDynamicListWithPaging(query);

            return GenRet.Success("季节差异下载", data);

        }
        /// <summary>
        /// Incremental read over FJSX4. Only the from element and the success label differ from the
        /// other reads.
        /// </summary>
        public object GetDifferenceForFJSX4(RequestWrapper request)
        {
            string settings = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                SXDM,SXMC,ISNULL(BYZD5, '') AS TZSY,ISNULL(BYZD1,'') AS BZ,CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                FJSX4
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterequal' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settings);
            ParamQuery query = request.ToParamQuery();

            FJSXService porvider = new FJSXService();
            var data = porvider.GetDynamicListWithPaging(query);

            return GenRet.Success("年度差异下载", data);

        }
        /// <summary>
        /// Incremental read over FJSX5, built the same way as the other nine.
        /// </summary>
        public object GetDifferenceForFJSX5(RequestWrapper request)
        {
            string settings = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                SXDM,SXMC,ISNULL(BYZD5, '') AS TZSY,ISNULL(BYZD1,'') AS BZ,CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                FJSX5
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterequal' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settings);
            ParamQuery query = request.ToParamQuery();

            FJSXService porvider = new FJSXService();
            var data = porvider.GetDynamicListWithPaging(query);

            return GenRet.Success("属性5差异下载", data);

        }
        /// <summary>
        /// Incremental read over FJSX6, built the same way as the other nine.
        /// </summary>
        public object GetDifferenceForFJSX6(RequestWrapper request)
        {
            string settings = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                SXDM,SXMC,ISNULL(BYZD5, '') AS TZSY,ISNULL(BYZD1,'') AS BZ,CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                FJSX6
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterequal' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settings);
            ParamQuery query = request.ToParamQuery();

            FJSXService porvider = new FJSXService();
            var data = porvider.GetDynamicListWithPaging(query);

            return GenRet.Success("属性6差异下载", data);

        }
        /// <summary>
        /// Incremental read over FJSX7, built the same way as the other nine.
        /// </summary>
        public object GetDifferenceForFJSX7(RequestWrapper request)
        {
            string settings = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                SXDM,SXMC,ISNULL(BYZD5, '') AS TZSY,ISNULL(BYZD1,'') AS BZ,CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                FJSX7
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterequal' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settings);
            ParamQuery query = request.ToParamQuery();

            FJSXService porvider = new FJSXService();
            var data = porvider.GetDynamicListWithPaging(query);

            return GenRet.Success("属性7差异下载", data);

        }
        /// <summary>
        /// Incremental read over FJSX8, built the same way as the other nine.
        /// </summary>
        public object GetDifferenceForFJSX8(RequestWrapper request)
        {
            string settings = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                SXDM,SXMC,ISNULL(BYZD5, '') AS TZSY,ISNULL(BYZD1,'') AS BZ,CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                FJSX8
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterequal' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settings);
            ParamQuery query = request.ToParamQuery();

            FJSXService porvider = new FJSXService();
            var data = porvider.GetDynamicListWithPaging(query);

            return GenRet.Success("属性8差异下载", data);

        }
        /// <summary>
        /// Incremental read over FJSX9, built the same way as the other nine.
        /// </summary>
        public object GetDifferenceForFJSX9(RequestWrapper request)
        {
            string settings = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                SXDM,SXMC,ISNULL(BYZD5, '') AS TZSY,ISNULL(BYZD1,'') AS BZ,CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                FJSX9
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterequal' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settings);
            ParamQuery query = request.ToParamQuery();

            FJSXService porvider = new FJSXService();
            var data = porvider.GetDynamicListWithPaging(query);

            return GenRet.Success("属性9差异下载", data);

        }
        /// <summary>
        /// Incremental read over FJSX10, built the same way as the other nine. Its rows come from
        /// the FJSX10 table even though the service is the shared FJSXService.
        /// </summary>
        public object GetDifferenceForFJSX10(RequestWrapper request)
        {
            string settings = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                SXDM,SXMC,ISNULL(BYZD5, '') AS TZSY,ISNULL(BYZD1,'') AS BZ,CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                FJSX10
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterequal' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settings);
            ParamQuery query = request.ToParamQuery();

            FJSXService porvider = new FJSXService();
            var data = porvider.GetDynamicListWithPaging(query);

            return GenRet.Success("属性10差异下载", data);

        }




        /// <summary>
        /// Passes the payload to FJSX1Service.Edit and returns its result as it is. Unlike the
        /// reads, the result is not wrapped in GenRet, so the response shape depends entirely on
        /// what Edit returns.
        /// </summary>
        public object EditForFJSX1(dynamic request)
        {
            // Because request is dynamic, the call to Edit is bound at run time. If the payload
            // cannot be matched to an Edit overload, the failure shows up as a runtime binder
            // exception rather than a compile error.
            var data = new FJSX1Service().Edit(request);
            return data;

        }
        /// <summary>
        /// Edit action for FJSX2. Its payload goes untouched to FJSX2Service, and that service's
        /// result is returned directly.
        /// </summary>
        public object EditForFJSX2(dynamic request)
        {
            var data = new FJSX2Service().Edit(request);
            return data;
        }
        /// <summary>
        /// Edit action for FJSX3. It uses a new FJSX3Service per call, with run-time binding of the
        /// dynamic payload.
        /// </summary>
        public object EditForFJSX3(dynamic request)
        {
            var data = new FJSX3Service().Edit(request);
            return data;
        }
        /// <summary>
        /// Edit action for FJSX4. It uses a new FJSX4Service per call, with run-time binding of the
        /// dynamic payload.
        /// </summary>
        public object EditForFJSX4(dynamic request)
        {
            var data = new FJSX4Service().Edit(request);
            return data;
        }
        /// <summary>
        /// Edit action for FJSX5. It uses a new FJSX5Service per call, with run-time binding of the
        /// dynamic payload.
        /// </summary>
        public object EditForFJSX5(dynamic request)
        {
            var data = new FJSX5Service().Edit(request);
            return data;
        }
        /// <summary>
        /// Edit action for FJSX6. It uses a new FJSX6Service per call, with run-time binding of the
        /// dynamic payload.
        /// </summary>
        public object EditForFJSX6(dynamic request)
        {
            var data = new FJSX6Service().Edit(request);
            return data;
        }
        /// <summary>
        /// Edit action for FJSX7. It uses a new FJSX7Service per call, with run-time binding of the
        /// dynamic payload.
        /// </summary>
        public object EditForFJSX7(dynamic request)
        {
            var data = new FJSX7Service().Edit(request);
            return data;
        }
        /// <summary>
        /// Edit action for FJSX8. It uses a new FJSX8Service per call, with run-time binding of the
        /// dynamic payload.
        /// </summary>
        public object EditForFJSX8(dynamic request)
        {
            var data = new FJSX8Service().Edit(request);
            return data;
        }
        /// <summary>
        /// Edit action for FJSX9. It uses a new FJSX9Service per call, with run-time binding of the
        /// dynamic payload.
        /// </summary>
        public object EditForFJSX9(dynamic request)
        {
            var data = new FJSX9Service().Edit(request);
            return data;
        }
        /// <summary>
        /// Edit action for FJSX10. Unlike the reads, which all share FJSXService, each edit goes to
        /// its own table-specific service class.
        /// </summary>
        public object EditForFJSX10(dynamic request)
        {
            var data = new FJSX10Service().Edit(request);
            return data;
        }
    }

}
