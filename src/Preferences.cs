/*
 * Holds the connection and data settings as static properties. Each is read once from appSettings
 * when the class is first used and can be overwritten afterwards. The two timeouts fall back to 15
 * and 30 when their keys are missing, and a non-numeric value makes Convert.ToInt32 throw during
 * that first use. Both connection strings are rebuilt from the current properties on every read,
 * so changing one, as ConnectionTests does with dBpass, affects the next connection opened. The
 * station GUID is fetched through SELVAROWreg on each access.
 */
using System;
using System.Configuration;
using SolviTec.DataFactories;
using SolviTec.Utils;

namespace SolviTec
{
    /// <summary>
    /// Connection and data settings of the calling program, read from its configuration file
    /// (appSettings); the station GUID is kept in the registry.
    /// </summary>
    public static class Preferences
    {
        public static string dBaddr { get; set; } = ConfigurationManager.AppSettings["dBaddr"];
        public static string dBname { get; set; } = ConfigurationManager.AppSettings["dBname"];
        public static string dBuser { get; set; } = ConfigurationManager.AppSettings["dBuser"];
        public static string dBpass { get; set; } = ConfigurationManager.AppSettings["dBpass"];
        public static int ConnectionTimeout { get; set; } = Convert.ToInt32(ConfigurationManager.AppSettings["ConnectionTimeout"] ?? "15");
        public static int SQLCommandTimeout { get; set; } = Convert.ToInt32(ConfigurationManager.AppSettings["SQLCommandTimeout"] ?? "30");
        public static string dataPath { get; set; } = ConfigurationManager.AppSettings["dataPath"];

        public static string SqlConnectionString
        {
            get { return ConnectionStrings.composeSQLconSTR(dBaddr, dBname, dBuser, dBpass, ConnectionTimeout, "SELVARO2"); }
        }

        public static string connectionString
        {
            get { return ConnectionStrings.composeConSTR(SqlConnectionString); }
        }

        public static string stationGUID
        {
            get { return SELVAROWreg.getStationID(); }
        }

        public static void generateAndSaveNewGUID()
        {
            SELVAROWreg.setNewStationID();
        }
    }
}
