// SQL Server stand-in for this machine: plain stand-ins of the ERP's stored procedures that the code EXECs.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Procedures
    {
        /// <summary>Runs procedure `name`; returns the query of its result set, or null when it gives none.</summary>
        internal static Tuple<string, SqliteParameter[]> Run(StandInCommand.Runner run, string name, object[] args)
        {
            throw new NotSupportedException("SQL Server stand-in: procedure " + name + " is not known");
        }
    }
}
