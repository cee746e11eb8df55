using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace Bralalia.Data
{
    /// <summary>Value types for typed parameters of the builders.</summary>
    public enum DataTypes { String }

    /// <summary>Opens database contexts by the name of a connection string of the config file.</summary>
    public static class Db
    {
        /// <summary>A new context on the connection string <paramref name="connectionName"/> (Sys, Bus), opened
        /// through DbProviderFactories with that entry's providerName.</summary>
        public static IDbContext Context(string connectionName)
        {
            var setting = ConfigurationManager.ConnectionStrings[connectionName];
            if (setting == null) throw new ConfigurationErrorsException("No connection string named '" + connectionName + "'.");
            return new DbContext(DbProviderFactories.GetFactory(setting.ProviderName), setting.ConnectionString);
        }
    }

    /// <summary>A database context: one connection (and transaction) for the commands made through it.</summary>
    public interface IDbContext : IDisposable
    {
        /// <summary>A command of SQL text with positional parameters @0, @1 …</summary>
        ISqlCommand Sql(string sql, params object[] parameters);
        IDbContext UseTransaction(bool useTransaction = true);
        IDbContext UseSharedConnection(bool useSharedConnection);
        IDbContext CommandTimeout(int seconds);
        IDbContext Commit();
        IDbContext Rollback();
        IInsertBuilder Insert(string table);
        IUpdateBuilder Update(string table);
        IDeleteBuilder Delete(string table);
    }

    public interface ISqlCommand
    {
        /// <summary>Runs the batch; rows affected.</summary>
        int Execute();
        /// <summary>Scalar T: first column of the first row, default when no row or NULL. object: the row as a
        /// <see cref="DynamicRow"/> or null. A class: the row mapped by column name, or null. Callers pass no mapper.</summary>
        T QuerySingle<T>(Action<T, IDataReader> customMapper = null);
        List<T> QueryMany<T>();
    }

    public interface IInsertBuilder
    {
        IInsertBuilder Column(string column, object value);
        int Execute();
    }

    public interface IUpdateBuilder
    {
        IUpdateBuilder Column(string column, object value);
        /// <summary>A condition written as SQL text, joined with AND.</summary>
        IUpdateBuilder WhereSql(string condition);
        int Execute();
    }

    public interface IDeleteBuilder
    {
        IDeleteBuilder Where(string column, object value, DataTypes type = DataTypes.String);
        /// <summary>A condition written as SQL text, joined with AND.</summary>
        IDeleteBuilder WhereSql(string condition);
        int Execute();
    }
}
