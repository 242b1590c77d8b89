/*
 * Builds connection strings for read.db3 and write.db3 in "_internal" under the app domain's
 * DataDirectory, recomputing the path on each access.
 */
using System;
using System.IO;

namespace WelroMex.Infrastructure
{
    public static class ConnectionStrings
    {
        private static string internalDirectory => Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory").ToString(), "_internal");

        public static string Read => $"Data source={internalDirectory}/read.db3";

        public static string Write => $"Data Source={internalDirectory}/write.db3";
    }
}
