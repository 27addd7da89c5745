/*
 * Lists the SQL Server instances that answer on the network through SqlDataSourceEnumerator, as
 * "server\instance", or "server" for a default instance. Where the enumeration cannot run it finds
 * none, so callers can fall back to other sources.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;

namespace Valnotia.Systems.SQLServer
{
    internal static class SQLInfoEnumerator
    {
        internal static string[] EnumerateSQLServers()
        {
            List<string> servers = new List<string>();
            try
            {
                DataTable dt = SqlDataSourceEnumerator.Instance.GetDataSources();
                foreach (DataRow row in dt.Rows)
                {
                    string server = row["ServerName"].ToString();
                    string instance = row["InstanceName"].ToString();
                    servers.Add(string.IsNullOrEmpty(instance) ? server : server + "\\" + instance);
                }
            }
            catch (Exception)
            {
                // Mono does not implement the enumeration; nothing is found then.
            }

            return servers.ToArray();
        }
    }
}
