// SQL Server stand-in for this machine: the ADO.NET provider factory (invariant name "SqlServerStandIn")
// that runs the program's T-SQL on SQLite through Mono.Data.Sqlite.
using System.Data.Common;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
    }
}
