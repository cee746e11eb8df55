/*
 * Brings two databases, reached through contexts named Sys and Bus, up to the schema the rest of
 * the program reads, and probes whether they can be reached. The private methods only build T-SQL
 * text. GenarateLogTable and GenColumnOfLastTimeStamp pass that text to client.Sql(...).Execute()
 * on a context opened for the call and disposed when the call ends. Each script first looks up a
 * table, column, index or row in the catalog views and changes the schema only when it is absent,
 * so both methods can run on every start. The three Test methods hold no state and turn any
 * exception into false.
 */
using System.Linq;
using Bralalia.Utils;
using Bralalia.Data;

namespace Bralalia.Core
{
    /// <summary>
    /// exe执行sql
    /// </summary>
    public class ExecuteSql
    {
        /// <summary>
        /// 创建日志表
        /// </summary>
        public static void GenarateLogTable()
        {
            // The log table lives in the database behind the Sys context, not in Bus. The using
            // block disposes the context after the single script runs. Any exception from Execute
            // is not caught here and reaches the caller.
            using (var client = Db.Context("Sys"))
            {
                // A second run changes nothing, because the script looks in Sysobjects for a user
                // table named Sys_Api_Log before creating it.
                client.Sql(GetLogTableSql()).Execute();
            }
        }
        /// <summary>
        /// 根据版本创建表或修改表
        /// </summary>
        public static void GenColumnOfLastTimeStamp()
        {
            // Every script below runs on one Bus context, in this order, each as a separate
            // Execute call with no transaction opened by this method. An exception from any call
            // leaves this method, and the later scripts do not run. Because each script checks the
            // catalog before changing anything, calling the method again skips what already exists
            // and resumes once the cause is removed. Most scripts issue ALTER TABLE against
            // business tables such as ShangPin or PFXHD, so those tables must already exist in
            // this database.
            using (var client = Db.Context("Bus"))
            {
                client.Sql(AddColumnForShangPin()).Execute();
                client.Sql(AddColumnForKeHu()).Execute();
                client.Sql(AddColumnForQuDao()).Execute();
                client.Sql(AddColumnForCangKu()).Execute();
                client.Sql(AddColumnForFJSX()).Execute();
                client.Sql(AddColumnForDKGZT()).Execute();
                // CreateTableOfPH must run before AddColumnForWangPuPH. If WangPuPH were missing,
                // object_id in that script would be NULL, its existence test would pass, and its
                // ALTER TABLE would fail on a table that does not exist.
                client.Sql(CreateTableOfPH()).Execute();
                client.Sql(AddColumnForWangPuPH()).Execute();
                client.Sql(AddColumnForColor()).Execute();
                client.Sql(AddColumnForSize()).Execute();
                client.Sql(AddColumnForSupplier()).Execute();
                client.Sql(AddColumnForDanWei()).Execute();
                client.Sql(AddColumnForKHLB()).Execute();
                client.Sql(AddColumnForQuYu()).Execute();
                // The scripts from AddColumnForPSEND through AddColumnForQDTHD each touch their
                // own tables and none reads what another adds, so their relative order carries no
                // dependency.
                client.Sql(AddColumnForPSEND()).Execute();
                client.Sql(AddColumnForPTSND()).Execute();
                client.Sql(AddColumnForSPJHD()).Execute();
                client.Sql(AddColumnForSPTHD()).Execute();
                client.Sql(AddColumnForJSEND()).Execute();
                client.Sql(AddColumnForJTSND()).Execute();
                client.Sql(AddColumnForJORDER()).Execute();
                client.Sql(AddColumnForJTSQD()).Execute();
                client.Sql(AddColumnForPFJRD()).Execute();
                client.Sql(AddColumnForFTSQD()).Execute();
                client.Sql(AddColumnForPHJRD()).Execute();
                client.Sql(AddColumnForPTSQD()).Execute();
                client.Sql(AddColumnForPFXHD()).Execute();
                client.Sql(AddColumnForPFTHD()).Execute();
                client.Sql(AddColumnForDBJRD()).Execute();
                client.Sql(AddColumnForDTSQD()).Execute();
                client.Sql(AddColumnForDSEND()).Execute();
                client.Sql(AddColumnForDTSND()).Execute();
                client.Sql(AddColumnForQDDBD()).Execute();
                client.Sql(AddColumnForQDTHD()).Execute();
                // CreateTableOfSetting both creates the settings table and inserts its row with ID
                // 1. The stored procedure created at the end of this method reads EnablePFXHD from
                // that row.
                client.Sql(CreateTableOfSetting()).Execute();
                client.Sql(CreateTableOfPayOrder()).Execute();
                client.Sql(CreateTableOfFunction()).Execute();
                client.Sql(CreateTableOfPFTemplate()).Execute();
                client.Sql(CreateTableOfBarCodeRecord()).Execute();
                client.Sql(CreateTableOfStore()).Execute();
                client.Sql(CreateTableOfDeviceInfo()).Execute();
                client.Sql(CreateTableOfUIConfigure()).Execute();
                // The check selects 1 when a stored procedure named WangPu_Pro_AddColumnOfPF is
                // listed in sysobjects. Only a result of 0 leads to creation. An existing
                // procedure is therefore kept as it is, and later edits to the text in
                // CreatePro_AddColumnOfPF do not reach a database that already has it.
                int judge = client.Sql(GetJudgeSqlOfPro_AddColumnOfPF()).QuerySingle<int>();
                if (judge == 0)
                {
                    // CREATE PROC must be the only statement of its batch, which is why the
                    // procedure text is sent as its own Sql call instead of being appended to
                    // another script. This method only creates the procedure; it does not execute
                    // it.
                    client.Sql(CreatePro_AddColumnOfPF()).Execute();
                }
                
            }
        }
        /// <summary>
        /// 测试系统库是否连接成功
        /// </summary>
        /// <returns>返回成功或失败</returns>
        public static bool TestSys()
        {
            // The result starts false and becomes true only after the query has run and the
            // context has been disposed without an exception. Any failure, whether opening the Sys
            // context, hitting the timeout or running the query, lands in the catch and yields
            // false. The exception is discarded, so only the boolean reaches the caller.
            var result = false;
            try
            {
                using (var client = Db.Context("Sys"))
                {
                    // A command timeout of 1 keeps the probe from waiting long on a database that
                    // accepts the connection but does not answer. It is set on this context before
                    // the query so that it applies to it.
                    client.CommandTimeout(1);
                    // select 1 touches no table, so success shows only that the database can be
                    // reached and can run a query. The returned value is not used.
                    client.Sql("select 1").QuerySingle<int>();
                }
                // Reached only when the using block has ended without an exception, so disposing
                // the context is part of what must succeed for true.
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// 测试账套信息是否存在
        /// </summary>
        /// <returns>返回成功或失败</returns>
        public static bool TestAccinformation()
        {
            // Unlike TestSys, this probe sets no command timeout and does not stop at reaching the
            // database. It asks whether the Sys database holds an SM_Account row whose vActID
            // equals the configured actID.
            var result = false;
            try
            {
                using (var client = Db.Context("Sys"))
                {
                    // top 1 1 returns the constant 1 for the first match, never a count. Count
                    // here is therefore 1 when at least one row matches, and several rows with the
                    // same vActID do not raise it above 1.
                    var sql = "SELECT top 1 1 FROM dbo.SM_Account WHERE vActID = @0";
                    // The actID setting is bound as parameter @0 rather than concatenated into the
                    // text. When no row matches, the method ends with false either way: if
                    // QuerySingle yields 0, the test below fails, and if it throws, the catch sets
                    // false.
                    var count = client.Sql(sql, GConfig.GetConfigString("actID", "")).QuerySingle<int>();
                    // Count can only be 1 or 0 here, so > 0 is the same as a matching account row
                    // being found.
                    if (count > 0) result = true;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// 测试账套库是否可以连接
        /// </summary>
        /// <returns>返回成功或失败</returns>
        public static bool TestBus()
        {
            // Same probe as TestSys, aimed at the Bus context that GenColumnOfLastTimeStamp
            // alters. True means the query ran and the context was disposed without an exception;
            // every failure gives false.
            var result = false;
            try
            {
                using (var client = Db.Context("Bus"))
                {
                    client.CommandTimeout(1);
                    // Success says nothing about whether the scripts of GenColumnOfLastTimeStamp
                    // have been applied to this database. It only shows that a trivial query can
                    // run there.
                    client.Sql("select 1").QuerySingle<int>();
                }
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }
        #region 获取sql脚本

        private static string GetLogTableSql()
        {
            // Creates Sys_Api_Log once; Xtype 'U' limits the Sysobjects lookup to user tables. ID
            // is a bigint identity starting at 1 and increasing by 1, so rows get 1, 2, 3 and so
            // on. It is the primary key but nonclustered, and with no clustered index declared the
            // table is stored as a heap. Every other column allows NULL. RequestJson and
            // ResponseJson use the text type, which is not limited by a declared length.
            string sql = @"
                        --创建日志表
                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='Sys_Api_Log' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[Sys_Api_Log](
	                        ID bigint identity(1, 1) not null ,
	                        ApiVersion varchar(10)  null ,
	                        ApiFrom int  null ,
	                        Token varchar(50)  null ,
	                        TenantCode bigint  null ,
	                        ApiName varchar(50)  null ,
	                        RequestJson text  null ,
	                        ResponseJson text  null ,
	                        OperateDate datetime  null ,
	                        constraint PK_Sys_Api_Log primary key nonclustered (ID)
                        )
                        END";
            return sql;
        }
        /// <summary>
        /// 商品追加最后操作时间戳
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForShangPin()
        {
            // This pattern is shared by every column script in this region. object_id turns the
            // bracketed table name into its id, OBJECTPROPERTY IsUserTable = 1 keeps only user
            // tables, and the column is added only when syscolumns has no row with that name. If
            // the table itself is absent, object_id returns NULL, the lookup finds nothing, NOT
            // EXISTS is true, and ALTER TABLE fails. SQL Server fills a TIMESTAMP column itself
            // and changes it on every insert or update of the row. A table can hold only one such
            // column, so one under another name makes this ALTER fail.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[ShangPin]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE ShangPin ADD LastChanged [TIMESTAMP] NULL
                        END";
            return sql;
        }
        /// <summary>
        /// 客户追加最后操作时间戳
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForKeHu()
        {
            // Four independent checks run in order in one batch. LastChanged comes first. MRFHCK
            // and SJKHDM follow as nullable varchar(50) columns, so existing rows get NULL in
            // them. An index on SJKHDM comes last. The index check looks in sysindexes for the
            // name INDEX_KeHu_SJKHDM on this table, so an index on the same column under another
            // name does not prevent a second one. The index step must follow the column step
            // because it needs SJKHDM to exist. The index is non-unique, so many rows may share
            // one SJKHDM value.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[KeHu]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE KeHu ADD LastChanged [TIMESTAMP] NULL
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[KeHu]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'MRFHCK')
                        BEGIN
                             ALTER TABLE KeHu ADD MRFHCK [VARCHAR](50) NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[KeHu]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SJKHDM')
                        BEGIN
                             ALTER TABLE KeHu ADD SJKHDM [VARCHAR](50) NULL
                        END
                        
                        if not exists (select 1 from dbo.sysindexes where name = N'INDEX_KeHu_SJKHDM' and id = object_id(N'[dbo].[KeHu]'))
                        begin
	                        create index [INDEX_KeHu_SJKHDM] ON [dbo].[KeHu]([SJKHDM]) ON [PRIMARY]
                        end";
            return sql;
        }
        /// <summary>
        /// 渠道追加最后操作时间戳
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForQuDao()
        {
            // Same LastChanged step as for ShangPin, applied to QuDao. The column is declared
            // NULL, but SQL Server still generates a timestamp value for every row.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QuDao]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE QuDao ADD LastChanged [TIMESTAMP] NULL
                        END";
            return sql;
        }
        /// <summary>
        /// 仓库追加最后操作时间戳
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForCangKu()
        {
            // Same single-column step for CangKu. If CangKu is missing from the Bus database, the
            // whole GenColumnOfLastTimeStamp run stops here with an error, and the scripts after
            // it do not run.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[CangKu]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE CangKu ADD LastChanged [TIMESTAMP] NULL
                        END";
            return sql;
        }
        /// <summary>
        /// 辅助属性1-10追加最后操作时间戳
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForFJSX()
        {
            // Ten copies of the LastChanged step, one per table FJSX1 to FJSX10, run in that order
            // in a single batch. A table that already has the column is skipped and the next one
            // is checked. All ten tables must exist, since a missing one makes its ALTER TABLE
            // raise an error that reaches the caller of GenColumnOfLastTimeStamp.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FJSX1]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE FJSX1 ADD LastChanged [TIMESTAMP] NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FJSX2]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE FJSX2 ADD LastChanged [TIMESTAMP] NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FJSX3]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE FJSX3 ADD LastChanged [TIMESTAMP] NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FJSX4]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE FJSX4 ADD LastChanged [TIMESTAMP] NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FJSX5]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE FJSX5 ADD LastChanged [TIMESTAMP] NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FJSX6]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE FJSX6 ADD LastChanged [TIMESTAMP] NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FJSX7]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE FJSX7 ADD LastChanged [TIMESTAMP] NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FJSX8]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE FJSX8 ADD LastChanged [TIMESTAMP] NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FJSX9]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE FJSX9 ADD LastChanged [TIMESTAMP] NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FJSX10]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE FJSX10 ADD LastChanged [TIMESTAMP] NULL
                        END";
            return sql;
        }
        /// <summary>
        /// 款色追加最后操作时间戳
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForColor()
        {
            // GuiGe1 and Group1 each get LastChanged. The second script is appended with a leading
            // semicolon, which only ends the first statement; both parts still travel to the
            // server as one batch in a single Execute call.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[GuiGe1]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE GuiGe1 ADD LastChanged [TIMESTAMP] NULL
                        END";
            sql += @";IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[Group1]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE Group1 ADD LastChanged [TIMESTAMP] NULL
                        END";
            return sql;
        }
        /// <summary>
        /// 尺码追加最后操作时间戳
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForSize()
        {
            // GuiGe2 and Group2 get LastChanged in the same two-part form as AddColumnForColor.
            // Each part checks its own table, so one table already having the column does not stop
            // the other from being altered.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[GuiGe2]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE GuiGe2 ADD LastChanged [TIMESTAMP] NULL
                        END";
            sql += @";IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[Group2]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE Group2 ADD LastChanged [TIMESTAMP] NULL
                        END";
            return sql;
        }
        /// <summary>
        /// 供应商追加最后操作时间戳
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForSupplier()
        {
            // LastChanged for GongHuoShang and for GHSPP, written as two statements inside one
            // literal rather than joined with +=. The result is the same: one batch with two
            // independent checks.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[GongHuoShang]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE GongHuoShang ADD LastChanged [TIMESTAMP] NULL
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[GHSPP]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE GHSPP ADD LastChanged [TIMESTAMP] NULL
                        END";
            return sql;
        }
        /// <summary>
        /// 单位追加最后操作时间戳
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForDanWei()
        {
            // LastChanged for DANWEI. The name is written in upper case in both object_id and
            // ALTER TABLE. Whether it matches a table spelled in other case depends on the
            // database collation.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DANWEI]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE DANWEI ADD LastChanged [TIMESTAMP] NULL
                        END";
            return sql;
        }
        /// <summary>
        /// 客户类别追加最后操作时间戳
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForKHLB()
        {
            // LastChanged for KHLB. Running it on a table that already has the column does
            // nothing, because only the column name is looked up.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[KHLB]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE KHLB ADD LastChanged [TIMESTAMP] NULL
                        END";
            return sql;
        }
        /// <summary>
        /// 区域追加最后操作时间戳
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForQuYu()
        {
            // LastChanged for QuYu. Like every step here, it checks only that a column of that
            // name exists, not its type, so an existing LastChanged of another type is left alone.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QuYu]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'LastChanged')
                        BEGIN
                             ALTER TABLE QuYu ADD LastChanged [TIMESTAMP] NULL
                        END";
            return sql;
        }
        /// <summary>
        /// 店铺挂账单追加字段
        /// create date 2016.9.23
        /// </summary>
        private static string AddColumnForDKGZT()
        {
            // Adds eight columns to DKGZT one at a time and then creates DKGZT_FY. The int and
            // numeric columns are NOT NULL DEFAULT(0), so SQL Server fills existing rows with 0
            // when each is added. OutTradeID, SKBZ, FHDJBH and THDJBH are nullable and start as
            // NULL. numeric(18, 6) keeps 18 digits, 6 of them after the point, so the largest
            // value is 999999999999.999999 and 12.5 is stored as 12.500000. Each DEFAULT(0) is
            // unnamed, so SQL Server gives the constraint a generated name.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DKGZT]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'PrintCount')
                        BEGIN
                             ALTER TABLE DKGZT ADD PrintCount [int] NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DKGZT]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'FYJE')
                        BEGIN
                             ALTER TABLE DKGZT ADD FYJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DKGZT]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'HXJE')
                        BEGIN
                             ALTER TABLE DKGZT ADD HXJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DKGZT]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'OutTradeID')
                        BEGIN
                             ALTER TABLE DKGZT ADD OutTradeID [varchar] (50) NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DKGZT]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SKBZ')
                        BEGIN
                             ALTER TABLE DKGZT ADD SKBZ [varchar] (100) NULL
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DKGZT]')
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'IsGenSPYC')
                        BEGIN
                             ALTER TABLE DKGZT ADD IsGenSPYC [int] NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DKGZT]')
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'FHDJBH')
                        BEGIN
                             ALTER TABLE DKGZT ADD FHDJBH [varchar] (20) NULL
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DKGZT]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'THDJBH')
                        BEGIN
                             ALTER TABLE DKGZT ADD THDJBH [varchar] (20) NULL
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='DKGZT_FY' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[DKGZT_FY]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_DKGZT_FY primary key nonclustered (DJBH,MXBH)
                        )
                        END";
            // The script ends by creating DKGZT_FY, whose primary key is the pair (DJBH, MXBH).
            // Rows ('A1','001') and ('A1','002') may coexist, but a second ('A1','001') is
            // rejected. The key is nonclustered and no clustered index is declared. The _SK and
            // _FY tables created below repeat this five-column layout of DJBH, MXBH, KMDM, JE and
            // BZ.
            return sql;
        }
        /// <summary>
        /// 旺铺批货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForWangPuPH()
        {
            // Adds PrintCount to a WangPuPH that lacks it. On a table just created by
            // CreateTableOfPH the column already exists, so the check skips the ALTER. On a
            // WangPuPH without the column, existing rows receive 0 from the default.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPuPH]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'PrintCount')
                        BEGIN
                             ALTER TABLE WangPuPH ADD PrintCount [int] NOT NULL DEFAULT(0)
                        END";
            return sql;
        }
        /// <summary>
        /// 批发发货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForPSEND()
        {
            // PrintCount for PSEND, NOT NULL with default 0, so every existing row reads 0 once
            // the column is added.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PSEND]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'PrintCount')
                        BEGIN
                             ALTER TABLE PSEND ADD PrintCount [int] NOT NULL DEFAULT(0)
                        END";
            return sql;
        }
        /// <summary>
        /// 批发退货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForPTSND()
        {
            // PrintCount for PTSND, in the same form as the PSEND step. Only the column name is
            // checked, so a PrintCount of another type already on PTSND is kept.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PTSND]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'PrintCount')
                        BEGIN
                             ALTER TABLE PTSND ADD PrintCount [int] NOT NULL DEFAULT(0)
                        END";
            return sql;
        }
        /// <summary>
        /// 商品进货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForSPJHD()
        {
            // Five numeric columns for SPJHD, all NOT NULL DEFAULT(0), followed by two tables,
            // SPJHD_SK and SPJHD_FY. A table is created only when no user table of that name
            // exists, so an existing SPJHD_SK with a different layout is left unchanged and is not
            // checked for the columns listed here.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPJHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'PrintCount')
                        BEGIN
                             ALTER TABLE SPJHD ADD PrintCount [int] NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPJHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'FYJE')
                        BEGIN
                             ALTER TABLE SPJHD ADD FYJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPJHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'ZRJE')
                        BEGIN
                             ALTER TABLE SPJHD ADD ZRJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPJHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'HXJE')
                        BEGIN
                             ALTER TABLE SPJHD ADD HXJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPJHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'YSJE')
                        BEGIN
                             ALTER TABLE SPJHD ADD YSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='SPJHD_SK' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[SPJHD_SK]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_SPJHD_SK primary key nonclustered (DJBH,MXBH)
                        )
                        END
                        
                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='SPJHD_FY' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[SPJHD_FY]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_SPJHD_FY primary key nonclustered (DJBH,MXBH)
                        )
                        END";
            return sql;
        }
        /// <summary>
        /// 商品退货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForSPTHD()
        {
            // Mirrors AddColumnForSPJHD for SPTHD: the same five columns with the same types and
            // defaults, and SPTHD_SK and SPTHD_FY with the same key. The two scripts are separate
            // strings, so a layout meant to stay shared has to be edited in both.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'PrintCount')
                        BEGIN
                             ALTER TABLE SPTHD ADD PrintCount [int] NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'FYJE')
                        BEGIN
                             ALTER TABLE SPTHD ADD FYJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'ZRJE')
                        BEGIN
                             ALTER TABLE SPTHD ADD ZRJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'HXJE')
                        BEGIN
                             ALTER TABLE SPTHD ADD HXJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'YSJE')
                        BEGIN
                             ALTER TABLE SPTHD ADD YSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='SPTHD_SK' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[SPTHD_SK]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_SPTHD_SK primary key nonclustered (DJBH,MXBH)
                        )
                        END
                        
                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='SPTHD_FY' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[SPTHD_FY]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_SPTHD_FY primary key nonclustered (DJBH,MXBH)
                        )
                        END";
            return sql;
        }
        /// <summary>
        /// 加盟店发货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForJSEND()
        {
            // PrintCount for JSEND, in the same form as the PSEND step, with existing rows
            // starting at 0.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[JSEND]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'PrintCount')
                        BEGIN
                             ALTER TABLE JSEND ADD PrintCount [int] NOT NULL DEFAULT(0)
                        END";
            return sql;
        }
        /// <summary>
        /// 加盟店退货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForJTSND()
        {
            // PrintCount for JTSND, in the same form as the PSEND step.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[JTSND]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'PrintCount')
                        BEGIN
                             ALTER TABLE JTSND ADD PrintCount [int] NOT NULL DEFAULT(0)
                        END";
            return sql;
        }
        /// <summary>
        /// 加盟店进货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForJORDER()
        {
            // Adds SCQK to JORDER as numeric(18, 6) NOT NULL with default 0. Existing rows read 0
            // after the change, and the largest storable value has 12 digits before the point.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[JORDER]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SCQK')
                        BEGIN
                             ALTER TABLE JORDER ADD SCQK [numeric] (18, 6) NOT NULL DEFAULT (0)
                        END";
            return sql;
        }
        /// <summary>
        /// 加盟店退货申请单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForJTSQD()
        {
            // SCQK for JTSQD, with the same type and default as on JORDER.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[JTSQD]')
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SCQK')
                        BEGIN
                             ALTER TABLE JTSQD ADD SCQK [numeric] (18, 6) NOT NULL DEFAULT (0)
                        END";
            return sql;
        }
        /// <summary>
        /// 批发进货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForPFJRD()
        {
            // The checks here are written on single lines but are the same catalog tests as
            // elsewhere. PFJRD gets SCQK, FYJE, ZRJE, YSJE and SSJE as NOT NULL numeric(18, 6)
            // columns defaulting to 0, and SKBZ as a nullable varchar(100). PFJRD_SK and PFJRD_FY
            // follow. Unlike the SPJHD script, this one adds no HXJE column.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFJRD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'SCQK')
                        BEGIN
                             ALTER TABLE PFJRD ADD SCQK [numeric] (18, 6) NOT NULL DEFAULT (0)
                        END
        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFJRD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'FYJE')
                        BEGIN
                             ALTER TABLE PFJRD ADD FYJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFJRD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'ZRJE')
                        BEGIN
                             ALTER TABLE PFJRD ADD ZRJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFJRD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE')
                        BEGIN
                             ALTER TABLE PFJRD ADD YSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFJRD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'SSJE')
                        BEGIN
                             ALTER TABLE PFJRD ADD SSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFJRD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'SKBZ')
                        BEGIN
                             ALTER TABLE PFJRD ADD SKBZ [varchar] (100) NULL
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='PFJRD_SK' And Xtype='U')
                        BEGIN
                            CREATE TABLE [dbo].[PFJRD_SK]
                            (
	                            [DJBH] [varchar] (20)  NOT NULL,
	                            [MXBH] [varchar] (20)  NOT NULL,
	                            [KMDM] [varchar] (20)  NOT NULL,
	                            [JE] [numeric] (18, 6) NULL,
	                            [BZ] [varchar] (255) NULL,
	                            constraint PK_PFJRD_SK primary key nonclustered (DJBH,MXBH)
                            )
                        END
                        
                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='PFJRD_FY' And Xtype='U')
                        BEGIN
                            CREATE TABLE [dbo].[PFJRD_FY]
                            (
	                            [DJBH] [varchar] (20)  NOT NULL,
	                            [MXBH] [varchar] (20)  NOT NULL,
	                            [KMDM] [varchar] (20)  NOT NULL,
	                            [JE] [numeric] (18, 6) NULL,
	                            [BZ] [varchar] (255) NULL,
	                            constraint PK_PFJRD_FY primary key nonclustered (DJBH,MXBH)
                            )
                        END";
            return sql;
        }
        /// <summary>
        /// 批发退货申请单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForFTSQD()
        {
            // Same column set and tables as AddColumnForPFJRD, applied to FTSQD, FTSQD_SK and
            // FTSQD_FY. A column already present under the same name keeps whatever type it has,
            // since only the name is checked.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FTSQD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'SCQK')
                        BEGIN
                             ALTER TABLE FTSQD ADD SCQK [numeric] (18, 6) NOT NULL DEFAULT (0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FTSQD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'FYJE')
                        BEGIN
                             ALTER TABLE FTSQD ADD FYJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FTSQD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'ZRJE')
                        BEGIN
                             ALTER TABLE FTSQD ADD ZRJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FTSQD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE')
                        BEGIN
                             ALTER TABLE FTSQD ADD YSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FTSQD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'SSJE')
                        BEGIN
                             ALTER TABLE FTSQD ADD SSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[FTSQD]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'SKBZ')
                        BEGIN
                             ALTER TABLE FTSQD ADD SKBZ [varchar] (100) NULL
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='FTSQD_SK' And Xtype='U')
                        BEGIN
                            CREATE TABLE [dbo].[FTSQD_SK]
                            (
	                            [DJBH] [varchar] (20)  NOT NULL,
	                            [MXBH] [varchar] (20)  NOT NULL,
	                            [KMDM] [varchar] (20)  NOT NULL,
	                            [JE] [numeric] (18, 6) NULL,
	                            [BZ] [varchar] (255) NULL,
	                            constraint PK_FTSQD_SK primary key nonclustered (DJBH,MXBH)
                            )
                        END
                        
                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='FTSQD_FY' And Xtype='U')
                        BEGIN
                            CREATE TABLE [dbo].[FTSQD_FY]
                            (
	                            [DJBH] [varchar] (20)  NOT NULL,
	                            [MXBH] [varchar] (20)  NOT NULL,
	                            [KMDM] [varchar] (20)  NOT NULL,
	                            [JE] [numeric] (18, 6) NULL,
	                            [BZ] [varchar] (255) NULL,
	                            constraint PK_FTSQD_FY primary key nonclustered (DJBH,MXBH)
                            )
                        END";
            return sql;
        }
        /// <summary>
        /// 批发换货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForPHJRD()
        {
            // SCQK for PHJRD alone, numeric(18, 6) NOT NULL defaulting to 0.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PHJRD]')
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SCQK')
                        BEGIN
                             ALTER TABLE PHJRD ADD SCQK [numeric] (18, 6) NOT NULL DEFAULT (0)
                        END";
            return sql;
        }
        /// <summary>
        /// 批发退货申请单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForPTSQD()
        {
            // SCQK for PTSQD, in the same form as the PHJRD step.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PTSQD]')
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SCQK')
                        BEGIN
                             ALTER TABLE PTSQD ADD SCQK [numeric] (18, 6) NOT NULL DEFAULT (0)
                        END";
            return sql;
        }
        /// <summary>
        /// 批发销货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForPFXHD()
        {
            // PFXHD receives FYJE, ZRJE, HXJE and SKBZ, plus the PFXHD_SK and PFXHD_FY tables.
            // YSJE is not among them: the WangPu_Pro_AddColumnOfPF procedure adds YSJE to PFXHD or
            // drops it according to the EnablePFXHD setting.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFXHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'FYJE')
                        BEGIN
                             ALTER TABLE PFXHD ADD FYJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFXHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'ZRJE')
                        BEGIN
                             ALTER TABLE PFXHD ADD ZRJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFXHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'HXJE')
                        BEGIN
                             ALTER TABLE PFXHD ADD HXJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFXHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SKBZ')
                        BEGIN
                             ALTER TABLE PFXHD ADD SKBZ [varchar] (100) NULL
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='PFXHD_SK' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[PFXHD_SK]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_PFXHD_SK primary key nonclustered (DJBH,MXBH)
                        )
                        END
                        
                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='PFXHD_FY' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[PFXHD_FY]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_PFXHD_FY primary key nonclustered (DJBH,MXBH)
                        )
                        END";
            return sql;
        }
        /// <summary>
        /// 批发退货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForPFTHD()
        {
            // Same set as AddColumnForPFXHD, for PFTHD and its _SK and _FY tables. YSJE on PFTHD
            // is likewise left to WangPu_Pro_AddColumnOfPF.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'FYJE')
                        BEGIN
                             ALTER TABLE PFTHD ADD FYJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'ZRJE')
                        BEGIN
                             ALTER TABLE PFTHD ADD ZRJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'HXJE')
                        BEGIN
                             ALTER TABLE PFTHD ADD HXJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SKBZ')
                        BEGIN
                             ALTER TABLE PFTHD ADD SKBZ [varchar] (100) NULL
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='PFTHD_SK' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[PFTHD_SK]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_PFTHD_SK primary key nonclustered (DJBH,MXBH)
                        )
                        END
                        
                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='PFTHD_FY' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[PFTHD_FY]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_PFTHD_FY primary key nonclustered (DJBH,MXBH)
                        )
                        END";
            return sql;
        }
        /// <summary>
        /// 调拨进货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForDBJRD()
        {
            // SCQK for DBJRD, numeric(18, 6) NOT NULL defaulting to 0, so existing rows read 0.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DBJRD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SCQK')
                        BEGIN
                             ALTER TABLE DBJRD ADD SCQK [numeric](18, 6) NOT NULL DEFAULT(0)
                        END";
            return sql;
        }
        /// <summary>
        /// 调拨退货申请单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForDTSQD()
        {
            // SCQK for DTSQD, in the same form as the DBJRD step.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DTSQD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SCQK')
                        BEGIN
                             ALTER TABLE DTSQD ADD SCQK [numeric](18, 6) NOT NULL DEFAULT(0)
                        END";
            return sql;
        }
        /// <summary>
        /// 调拨发货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForDSEND()
        {
            // SCQK for DSEND, in the same form as the DBJRD step.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DSEND]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SCQK')
                        BEGIN
                             ALTER TABLE DSEND ADD SCQK [numeric](18, 6) NOT NULL DEFAULT(0)
                        END";
            return sql;
        }
        /// <summary>
        /// 调拨退货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForDTSND()
        {
            // SCQK for DTSND, in the same form as the DBJRD step.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[DTSND]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SCQK')
                        BEGIN
                             ALTER TABLE DTSND ADD SCQK [numeric](18, 6) NOT NULL DEFAULT(0)
                        END";
            return sql;
        }
        /// <summary>
        /// 渠道调拨单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForQDDBD()
        {
            // QDDBD receives FYJE, ZRJE, HXJE, YSJE and SSJE as NOT NULL numeric(18, 6) columns
            // defaulting to 0, and SKBZ as a nullable varchar(100). QDDBD_SK and QDDBD_FY follow,
            // keyed on (DJBH, MXBH). The steps are separate statements in one batch, so adding
            // SSJE does not depend on YSJE having been added just before.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDDBD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'FYJE')
                        BEGIN
                             ALTER TABLE QDDBD ADD FYJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDDBD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'ZRJE')
                        BEGIN
                             ALTER TABLE QDDBD ADD ZRJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDDBD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'HXJE')
                        BEGIN
                             ALTER TABLE QDDBD ADD HXJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDDBD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'YSJE')
                        BEGIN
                             ALTER TABLE QDDBD ADD YSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDDBD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SSJE')
                        BEGIN
                             ALTER TABLE QDDBD ADD SSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDDBD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SKBZ')
                        BEGIN
                             ALTER TABLE QDDBD ADD SKBZ [varchar] (100) NULL
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='QDDBD_SK' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[QDDBD_SK]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_QDDBD_SK primary key nonclustered (DJBH,MXBH)
                        )
                        END
                        
                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='QDDBD_FY' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[QDDBD_FY]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_QDDBD_FY primary key nonclustered (DJBH,MXBH)
                        )
                        END";
            return sql;
        }
        /// <summary>
        /// 渠道退货单追加字段
        /// create date 2016.9.26
        /// </summary>
        private static string AddColumnForQDTHD()
        {
            // Same column set and tables as AddColumnForQDDBD, applied to QDTHD, QDTHD_SK and
            // QDTHD_FY. Each step is skipped on its own when its column or table already exists.
            var sql = @"IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'FYJE')
                        BEGIN
                             ALTER TABLE QDTHD ADD FYJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'ZRJE')
                        BEGIN
                             ALTER TABLE QDTHD ADD ZRJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'HXJE')
                        BEGIN
                             ALTER TABLE QDTHD ADD HXJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'YSJE')
                        BEGIN
                             ALTER TABLE QDTHD ADD YSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SSJE')
                        BEGIN
                             ALTER TABLE QDTHD ADD SSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[QDTHD]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'SKBZ')
                        BEGIN
                             ALTER TABLE QDTHD ADD SKBZ [varchar] (100) NULL
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='QDTHD_SK' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[QDTHD_SK]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_QDTHD_SK primary key nonclustered (DJBH,MXBH)
                        )
                        END
                        
                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='QDTHD_FY' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[QDTHD_FY]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_QDTHD_FY primary key nonclustered (DJBH,MXBH)
                        )
                        END";
            return sql;
        }
        /// <summary>
        /// 创建旺铺批货数据表
        /// create date 2016.9.26
        /// </summary>
        private static string CreateTableOfPH()
        {
            // Creates WangPuPH and four child tables, WangPuPH_FH, WangPuPH_TH, WangPuPH_SK and
            // WangPuPH_FY, each only if absent. A fresh WangPuPH already has FYJE, HXJE, YSJE and
            // PrintCount. The ALTER steps at the end add FYJE, HXJE and YSJE to a WangPuPH that
            // lacks them and skip them otherwise. Only YGDM carries an explicit collation; the
            // other varchar columns take the database default. Several numeric columns are
            // nullable but default to 0, so an INSERT that omits them stores 0, while one that
            // passes NULL stores NULL.
            var sql = @"IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPuPH' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[WangPuPH]
                        (
	                        [DJBH] [varchar] (20) NOT NULL,
	                        [RQ] [datetime] NOT NULL,
	                        [QDDM] [varchar] (20) NOT NULL,
	                        [DM1] [varchar] (20)  NOT NULL,  --商店仓库
	                        [DM2] [varchar] (20)  NOT NULL,  --出库仓
	                        [DM4] [varchar] (20)  NOT NULL,  --发货类型
	                        [BYZD1] [char] (1)  NULL,   --价格选择
	                        [BYZD5] [varchar] (20) NULL,  --参考价格
	                        [BYZD12] [numeric] (18, 6) NOT NULL DEFAULT (1),  --整单折扣
	                        [YGDM] [varchar] (20) COLLATE Chinese_PRC_CI_AS NULL,  --业务员
	                        [BYZD13] [numeric] (18, 6) NOT NULL DEFAULT (0),  --付款期限
                            [FHSL] [numeric] (18, 6) NULL DEFAULT (0),  --发货数量
	                        [THSL] [numeric] (18, 6) NULL DEFAULT (0),  --退货数量
	                        [SL] [numeric] (18, 6) NULL DEFAULT (0),    --合计数量
	                        [FHJE] [numeric] (18, 6) NULL DEFAULT (0),  --发货金额
	                        [THJE] [numeric] (18, 6) NULL DEFAULT (0),  --退货金额
	                        [JE] [numeric] (18, 6) NULL DEFAULT (0),    --合计金额
	                        [ZRJE] [numeric] (18, 6) NULL DEFAULT (0),  --折让金额
                            [FYJE] [numeric](18, 6) NOT NULL DEFAULT(0), --费用金额
                            [HXJE] [numeric](18, 6) NOT NULL DEFAULT(0), --核销金额
                            [YSJE] [numeric](18, 6) NOT NULL DEFAULT(0), --应收金额
	                        [SSJE] [numeric] (18, 6) NULL DEFAULT (0),  --实收金额
	                        [PHDJBH] [varchar] (20) NULL, --出库单单号
	                        [THDJBH] [varchar] (20) NULL, --入库单单号
	                        [LL] [char] (1) NULL DEFAULT ('1'),  --是否结算
	                        [JE_3] [numeric] (18, 6) NULL DEFAULT (0),  --冲抵订金
	                        [ZSR] [varchar] (20) NULL,   --收款方式
	                        [LLR] [varchar] (20) NULL DEFAULT ('0'),  --收款科目
	                        [JE_2] [numeric] (18, 6) NULL DEFAULT (0),  --上次欠款
	                        [FPLX] [char] (1) NULL,  --发票类型 默认0
	                        [ZDR] [varchar] (50) NULL, --制单人
	                        [RQ_4] [datetime] NULL,  --制单日期
	                        [BYZD4] [varchar] (20) NULL,  --修改人
	                        [RQ_3] [datetime] NULL,  --修改日期
	                        [BYZD9] [numeric] (18, 6) NULL DEFAULT (0),  --打印次数
	                        [YS] [char] (1) NULL DEFAULT ('0'),  --结算
                            [YSR] [varchar] (50) NULL,
	                        [YSRQ] [datetime] NULL,
                            [PrintCount] [int] NOT NULL DEFAULT(0),
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_WangPuPH primary key nonclustered (DJBH)
                        )
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPuPH_FH' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[WangPuPH_FH]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [HH] [numeric] (18, 6) NULL,
	                        [SPDM] [varchar] (20)  NOT NULL,
	                        [GG1DM] [varchar] (20) NULL,
	                        [GG2DM] [varchar] (20) NULL,
	                        [CKJ] [numeric] (18, 6) NULL,  --标准价
	                        [ZK] [numeric] (18, 6) NULL,
	                        [DJ] [numeric] (18, 6) NULL,
	                        [SL] [numeric] (18, 6) NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZJE] [numeric] (18, 6) NULL,
	                        [BYZD12] [numeric] (18, 6) NULL,  --参考价
	                        [BYZD1] [char] (1) NULL DEFAULT('0'),  --补货
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_WangPuPH_FH primary key nonclustered (DJBH,MXBH)
                        )
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPuPH_TH' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[WangPuPH_TH]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [HH] [numeric] (18, 6) NULL,
	                        [SPDM] [varchar] (20)  NOT NULL,
	                        [GG1DM] [varchar] (20) NULL,
	                        [GG2DM] [varchar] (20) NULL,
	                        [CKJ] [numeric] (18, 6) NULL,  --标准价
	                        [ZK] [numeric] (18, 6) NULL,
	                        [DJ] [numeric] (18, 6) NULL,
	                        [SL] [numeric] (18, 6) NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZJE] [numeric] (18, 6) NULL,
	                        [BYZD12] [numeric] (18, 6) NULL,  --参考价
	                        [BYZD1] [char] (1) NULL DEFAULT('0'),  --补货
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_WangPuPH_TH primary key nonclustered (DJBH,MXBH)
                        )
                        END

                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPuPH_SK' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[WangPuPH_SK]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_WangPuPH_SK primary key nonclustered (DJBH,MXBH)
                        )
                        END
                        
                        IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPuPH_FY' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[WangPuPH_FY]
                        (
	                        [DJBH] [varchar] (20)  NOT NULL,
	                        [MXBH] [varchar] (20)  NOT NULL,
	                        [KMDM] [varchar] (20)  NOT NULL,
	                        [JE] [numeric] (18, 6) NULL,
	                        [BZ] [varchar] (255) NULL,
	                        constraint PK_WangPuPH_FY primary key nonclustered (DJBH,MXBH)
                        )
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPuPH]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'FYJE')
                        BEGIN
                             ALTER TABLE WangPuPH ADD FYJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPuPH]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'HXJE')
                        BEGIN
                             ALTER TABLE WangPuPH ADD HXJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPuPH]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'YSJE')
                        BEGIN
                             ALTER TABLE WangPuPH ADD YSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                        END";
            // Rows in WangPuPH_FH and WangPuPH_TH are keyed on (DJBH, MXBH) and share DJBH with
            // the WangPuPH header, but no foreign key is declared. Deleting a header therefore
            // neither removes nor blocks its detail rows.
            return sql;
        }
        /// <summary>
        /// 创建系统参数配置表
        /// create date 2016.11.29
        /// </summary>
        private static string CreateTableOfSetting()
        {
            // Creates WangPu_ParamSetting with nine flag columns, then runs one ALTER step for
            // each of ten flags so that a table lacking any of them gains it. On a freshly created
            // table only ClosePrintAlert, EnablePFXHD and EnableSKForPFJRD are actually added,
            // because the other seven names already exist. Flags are int NOT NULL and default to
            // 0, except AutoCodeForColor, AutoCodeForCustomer and EnableDJVerify, which default to
            // 1.
            var sql = @"IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPu_ParamSetting' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[WangPu_ParamSetting]
                        (
	                        [ID] [int] NOT NULL,
	                        [AutoJZForPH] [int] NOT NULL DEFAULT(0),
	                        [AutoJZForPF] [int] NOT NULL DEFAULT(0),
                            [UseWxPay] [int] NOT NULL DEFAULT(0),
                            [AutoCodeForColor] [int] NOT NULL DEFAULT(1),
                            [AutoCodeForCustomer] [int] NOT NULL DEFAULT(1),
                            [OrderDetailsFoldingShow] [int] NOT NULL DEFAULT(0),
                            [UseBarCodeScan] [int] NOT NULL DEFAULT(0),
                            [EnableDJVerify] [int] NOT NULL DEFAULT(1),
                            [EnablePFJRDAutoToPF] [int] NOT NULL DEFAULT(0),
	                        constraint PK_WangPu_ParamSetting primary key nonclustered (ID)
                        )
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPu_ParamSetting]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'UseWxPay')
                        BEGIN
                             ALTER TABLE WangPu_ParamSetting ADD UseWxPay [int] NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPu_ParamSetting]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'AutoCodeForColor')
                        BEGIN
                             ALTER TABLE WangPu_ParamSetting ADD AutoCodeForColor [int] NOT NULL DEFAULT(1)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPu_ParamSetting]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'AutoCodeForCustomer')
                        BEGIN
                             ALTER TABLE WangPu_ParamSetting ADD AutoCodeForCustomer [int] NOT NULL DEFAULT(1)
                        END
                        
                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPu_ParamSetting]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'OrderDetailsFoldingShow')
                        BEGIN
                             ALTER TABLE WangPu_ParamSetting ADD OrderDetailsFoldingShow [int] NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPu_ParamSetting]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1
                            AND name = 'ClosePrintAlert')
                        BEGIN
                             ALTER TABLE WangPu_ParamSetting ADD ClosePrintAlert [int] NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPu_ParamSetting]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'EnablePFXHD')
                        BEGIN
                             ALTER TABLE WangPu_ParamSetting ADD EnablePFXHD [int] NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPu_ParamSetting]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'EnableSKForPFJRD')
                        BEGIN
                             ALTER TABLE WangPu_ParamSetting ADD EnableSKForPFJRD [int] NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPu_ParamSetting]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'UseBarCodeScan')
                        BEGIN
                             ALTER TABLE WangPu_ParamSetting ADD UseBarCodeScan [int] NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPu_ParamSetting]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'EnableDJVerify')
                        BEGIN
                             ALTER TABLE WangPu_ParamSetting ADD EnableDJVerify [int] NOT NULL DEFAULT(1)
                        END

                        IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[WangPu_ParamSetting]') 
	                    AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'EnablePFJRDAutoToPF')
                        BEGIN
                             ALTER TABLE WangPu_ParamSetting ADD EnablePFJRDAutoToPF [int] NOT NULL DEFAULT(0)
                        END

                        IF NOT EXISTS(select top 1 1 from WangPu_ParamSetting where ID = 1)
                        BEGIN
                             INSERT INTO WangPu_ParamSetting(ID,AutoJZForPH,AutoJZForPF) VALUES(1,1,1)
                        END";
            // The final step inserts row 1 only when it is missing. It sets AutoJZForPH and
            // AutoJZForPF to 1 and leaves every other flag at its default; for example,
            // EnablePFXHD starts at 0 and EnableDJVerify at 1. An existing row 1 keeps its values,
            // and this script inserts no other ID.
            return sql;
        }
        /// <summary>
        /// 微信在线支付表
        /// create date 2016.12.3
        /// </summary>
        private static string CreateTableOfPayOrder()
        {
            // Creates WangPu_PayOrder with a bigint IDENTITY key; with no seed or increment given,
            // IDENTITY starts at 1 and steps by 1. OutTradeID and BillName are required, while
            // TransactionID and both times may be NULL. The index on OutTradeID is checked and
            // created separately from the table, so a table lacking it gains it. The index is not
            // unique, so two rows may share an OutTradeID.
            var sql = @"IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPu_PayOrder' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[WangPu_PayOrder]
                        (
	                        [ID] [bigint] NOT NULL IDENTITY,
	                        [OutTradeID] [VARCHAR] (50) NOT NULL ,
                            [TransactionID] [VARCHAR] (50) NULL ,
                            [BillName] [VARCHAR] (20) NOT NULL ,
	                        [StartTime] [datetime] NULL,
                            [FinishTime] [datetime] NULL
	                        constraint PK_WangPu_PayOrder primary key nonclustered (ID)
                        )
                        END
                        
                        if not exists (select * from dbo.sysindexes where name = N'INDEX_WangPu_PayOrder_OutTradeID' and id = object_id(N'[dbo].[WangPu_PayOrder]'))
                        begin
	                        create index [INDEX_WangPu_PayOrder_OutTradeID] ON [dbo].[WangPu_PayOrder]([OutTradeID]) ON [PRIMARY]
                        end";
            return sql;
        }
        /// <summary>
        /// 功能权限限制设置表
        /// create date 2017.1.10
        /// </summary>
        private static string CreateTableOfFunction()
        {
            // A single-column table keyed on FuncCode, so each code can appear once, and inserting
            // the same FuncCode twice fails on the primary key. Nothing is inserted here, so a new
            // table starts empty.
            var sql = @"IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPu_Function' And Xtype='U')
                        BEGIN
                        CREATE TABLE [dbo].[WangPu_Function]
                        (
	                        [FuncCode] [VARCHAR] (20) NOT NULL 
	                        constraint PK_WangPu_Function primary key nonclustered (FuncCode)
                        )
                        END";
            return sql;
        }
        /// <summary>
        /// 界面配置表
        /// create date 2017.5.9
        /// </summary>
        private static string CreateTableOfUIConfigure()
        {
            // The key is the pair (TableName, NameKey), giving one row per named entry within a
            // table. IsVisible is an int that becomes 1 when an INSERT omits it. All three text
            // columns are varchar(20), so values longer than 20 characters do not fit.
            var sql = @"IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPu_UIConfigure' And Xtype='U')
                        BEGIN
                            CREATE TABLE [dbo].[WangPu_UIConfigure]
                            (
	                            [TableName] [VARCHAR] (20) NOT NULL,
                                [NameKey] [VARCHAR] (20) NOT NULL,
                                [CaptionName] [VARCHAR] (20) NOT NULL,
                                [IsVisible] [int] NOT NULL DEFAULT(1),
	                            constraint PK_WangPu_UIConfigure primary key nonclustered (TableName,NameKey)
                            )
                        END";
            return sql;
        }
        /// <summary>
        /// 批发小票模板
        /// create date 2017.1.10
        /// </summary>
        private static string CreateTableOfPFTemplate()
        {
            // Creates WangPu_PFTemplate keyed on ID and, when row 1 is missing, inserts that row
            // with a fixed title and empty strings in the other 17 text columns. Empty strings are
            // inserted rather than NULL, so a reader sees '' for unset fields on that row. The
            // INSERT lists all 19 columns, and the VALUES list must keep the same count and order.
            // A column added to the table must be added to both lists or left out of both.
            var sql = @"IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPu_PFTemplate' And Xtype='U')
                        BEGIN
                            CREATE TABLE [dbo].[WangPu_PFTemplate]
                            (
	                            [ID] [int] NOT NULL,
                                [Title] [varchar] (20) NOT NULL,
                                [Mobile] [varchar] (100) NULL,
                                [TelPhone] [varchar] (100) NULL,
                                [WeChatID] [varchar] (100) NULL,
                                [Address] [varchar] (100) NULL,
                                [AccountName1] [varchar] (20) NULL,
                                [AccountNumber1] [varchar] (50) NULL,
                                [AccountName2] [varchar] (20) NULL,
                                [AccountNumber2] [varchar] (50) NULL,
                                [AccountName3] [varchar] (20) NULL,
                                [AccountNumber3] [varchar] (50) NULL,
                                [AccountName4] [varchar] (20) NULL,
                                [AccountNumber4] [varchar] (50) NULL,
                                [AccountName5] [varchar] (20) NULL,
                                [AccountNumber5] [varchar] (50) NULL,
                                [AccountName6] [varchar] (20) NULL,
                                [AccountNumber6] [varchar] (50) NULL,
                                [Memo] [varchar] (1000) NULL,
	                            constraint PK_WangPu_PFTemplate primary key nonclustered (ID)
                            )
                        END

                        IF NOT EXISTS(select top 1 1 from WangPu_PFTemplate where ID = 1)
                        BEGIN
                             INSERT INTO WangPu_PFTemplate(ID,Title,Mobile,TelPhone,WeChatID,Address,AccountName1,AccountNumber1,AccountName2,AccountNumber2,AccountName3,AccountNumber3,AccountName4,AccountNumber4,AccountName5,AccountNumber5,AccountName6,AccountNumber6,Memo) 
                             VALUES(1,'小票抬头','','','','','','','','','','','','','','','','','')
                        END";
            return sql;
        }
        /// <summary>
        /// 资料条码对照表
        /// create date 2017.2.15
        /// </summary>
        private static string CreateTableOfBarCodeRecord()
        {
            // Maps each BarCode to one GoodsCode, ColorCode and SizeCode. BarCode is the primary
            // key, so a second row with the same bar code is rejected, while many bar codes may
            // point at the same code triple. All four columns are NOT NULL varchar(50).
            var sql = @"IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPu_BarCodeRecord' And Xtype='U')
                        BEGIN
                            CREATE TABLE [dbo].[WangPu_BarCodeRecord]
                            (
	                            [BarCode] [VARCHAR] (50) NOT NULL,
                                [GoodsCode] [VARCHAR] (50) NOT NULL,
                                [ColorCode] [VARCHAR] (50) NOT NULL,
                                [SizeCode] [VARCHAR] (50) NOT NULL,
	                            constraint PK_WangPu_BarCodeRecord primary key nonclustered (BarCode)
                            )
                        END";
            return sql;
        }
        /// <summary>
        /// 获取批发存储过程旺铺创建
        /// </summary>
        private static string GetJudgeSqlOfPro_AddColumnOfPF()
        {
            // xtype 'P' limits the match to stored procedures. The query returns the constant 1
            // when WangPu_Pro_AddColumnOfPF exists, and GenColumnOfLastTimeStamp compares the
            // result with 0.
            var sql = @"select top 1 1 from sysobjects where name='WangPu_Pro_AddColumnOfPF' and xtype='P'";
            return sql;
        }
        /// <summary>
        /// 批发动态存储过程，创建或删除YSJE字段
        /// create date 2017.04.19
        /// </summary>
        private static string CreatePro_AddColumnOfPF()
        {
            // Procedure text for WangPu_Pro_AddColumnOfPF, which reads EnablePFXHD from
            // WangPu_ParamSetting row 1. When the value is 1, YSJE is added to PFXHD and PFTHD as
            // numeric(18, 6) NOT NULL DEFAULT(0) wherever it is missing. Otherwise YSJE is
            // dropped, including when row 1 is absent and the variable stays NULL. A column bound
            // to a default cannot be dropped, and SQL Server generates the default's name. The
            // name is therefore found through syscolumns.cdefault and sysobjects xtype 'D', and
            // both drops run through sp_executesql.
            string sql = @"
                        /*
                        by create bralalia 2017-004-19
                        主要处理动态创建PFXHD的YSJE字段
                        */
                        CREATE PROC WangPu_Pro_AddColumnOfPF
                        AS

                        DECLARE @EnablePFXHD INT ,
		                        @cdefault INT = 0,  --默认约束ID
		                        @conName VARCHAR(100),
                                @sql nvarchar(2000)
        
                        --取参数     
                        SELECT @EnablePFXHD=EnablePFXHD FROM dbo.WangPu_ParamSetting WHERE ID = 1
                        IF(@EnablePFXHD = 1)
                        BEGIN
                                IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFXHD]')  AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE')
                                BEGIN
                                     ALTER TABLE PFXHD ADD YSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                                END
        
	                            IF NOT EXISTS (SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFTHD]')  AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE')
                                BEGIN
                                     ALTER TABLE PFTHD ADD YSJE [numeric](18, 6) NOT NULL DEFAULT(0)
                                END
                        END
                        ELSE
                        BEGIN
		                        --取约束ID
		                        SELECT @cdefault = cdefault FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFXHD]')  AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE'
		                        SELECT @conName = name FROM sysobjects WHERE id = @cdefault AND xtype = 'D'
		                        IF(ISNULL(@conName,'') = '') RETURN;
		                        SET @sql = 'ALTER TABLE PFXHD DROP CONSTRAINT ' + @conName
		                        SET @sql = @sql + ';ALTER TABLE PFXHD DROP COLUMN YSJE'
		                        exec sp_executesql @sql
		                        --退货单
		                        SELECT @cdefault = cdefault FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFTHD]')  AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE'
		                        SELECT @conName = name FROM sysobjects WHERE id = @cdefault AND xtype = 'D'
	                            IF(ISNULL(@conName,'') = '') RETURN;
		                        SET @sql = 'ALTER TABLE dbo.PFTHD DROP CONSTRAINT ' + @conName
		                        SET @sql = @sql + ';ALTER TABLE dbo.PFTHD DROP COLUMN YSJE'
		                        exec sp_executesql @sql
                        END";
            // With a default constraint named DF_A on PFXHD.YSJE, @sql becomes 'ALTER TABLE PFXHD
            // DROP CONSTRAINT DF_A;ALTER TABLE PFXHD DROP COLUMN YSJE', which drops the constraint
            // before the column. If no default name is found for PFXHD, ISNULL turns the missing
            // name into '', and RETURN leaves the procedure before the PFTHD steps run.
            return sql;
        }
        /// <summary>
        /// 创建旺铺设备信息表
        /// create date 2017.6.4
        /// </summary>
        private static string CreateTableOfDeviceInfo()
        {
            // Keyed on DeviceID, so each device appears once. StoreCode is an int NOT NULL of the
            // same type as WangPu_Store.StoreCode, but no foreign key links them, so a row may
            // name a store code that has no WangPu_Store row.
            var sql = @"IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPu_DeviceInfo' And Xtype='U')
                        BEGIN
                            CREATE TABLE [dbo].[WangPu_DeviceInfo]
                            (
                                [DeviceID] [varchar] (50) NOT NULL,
                                [StoreCode] [int] NOT NULL,
                                [UsePerson] [varchar] (20) NULL,
                                [UseDate] [datetime] NULL,
                                [RegDate] [datetime] NULL,
	                            constraint PK_WangPu_DeviceInfo primary key nonclustered (DeviceID)
                            )
                        END";
            return sql;
        }
        /// <summary>
        /// 创建门店信息表
        /// create date 2017.6.4
        /// </summary>
        private static string CreateTableOfStore()
        {
            // Creates WangPu_Store and makes sure store code 1 exists, inserting it with a fixed
            // default name when missing. An existing row 1 keeps its name, and StoreName is a NOT
            // NULL varchar(50).
            var sql = @"IF NOT EXISTS(SELECT TOP 1 1 From Sysobjects Where Name='WangPu_Store' And Xtype='U')
                        BEGIN
                            CREATE TABLE [dbo].[WangPu_Store]
                            (
                                [StoreCode] [int] NOT NULL,
                                [StoreName] [varchar] (50) NOT NULL,
	                            constraint PK_WangPu_Store primary key nonclustered (StoreCode)
                            )
                        END

                        IF NOT EXISTS(select top 1 1 from WangPu_Store where StoreCode = 1)
                        BEGIN
                             INSERT INTO WangPu_Store(StoreCode,StoreName) 
                             VALUES(1,'未定义')
                        END";
            return sql;
        }
        #endregion
    }
}
