/*
 * Checks and inspects a SQL Server connection built by MSWSQLConnectionFactory. The parameterless
 * check reads the address, user, password and database name from Preferences and passes them to
 * the full overload. That overload opens and then closes a connection, with 10 passed as the
 * factory's last argument. It reports failure by returning false and handing back the caught
 * exception. GetDatabaseList connects without a database name and reads the database names from
 * the "Databases" schema table, letting errors reach the caller.
 */
using SolviTec.DataFactories;
using System;
using System.Data;
using System.Data.SqlClient;

namespace SolviTec.Utils
{
    public class DataBaseMaint: IDisposable
	{
		public DataBaseMaint()
		{
		}

		public bool CheckDatabaseConnection()
		{
			Exception exc;
			return CheckDatabaseConnection(Preferences.dBaddr,
							Preferences.dBuser, Preferences.dBpass,
							Preferences.dBname,out exc);
		}

		public bool CheckDatabaseConnection(string dbaddr, string user, string pass, string dbname)
		{
			Exception exc;
			return CheckDatabaseConnection(dbaddr, user, pass, dbname, out exc);
		}

		/// <summary>
		/// Returns false without trying to connect when the address, user or password is null, and
		/// a null database name becomes an empty string. Any exception from creating or opening the
		/// connection is caught and passed back through exs, so callers get false instead of a
		/// throw.
		/// </summary>
		public bool CheckDatabaseConnection(string dbaddr, string user, string pass, string dbname,
											out Exception exs)
		{
			bool ret = false;
			exs = null;
			if (dbaddr != null && user != null && pass != null)
			{
				try
				{
					using (MSWSQLConnectionFactory conf = new MSWSQLConnectionFactory())
					{

						using (SqlConnection conn = conf.createConnection(dbaddr, user, pass,
								(dbname != null ? dbname : ""), 10))
						{
							conn.Open();
							conn.Close();
							ret = true;
						}
					}
				}
				catch (Exception e)
				{
					exs = e;
				}
			}
			return ret;
		}

		public string[] GetDatabaseList(string dbaddr, string user, string pass)
		{
			string[] lstDBs = null;
			try
			{
					using (MSWSQLConnectionFactory conf = new MSWSQLConnectionFactory())
					{

						using (SqlConnection conn = conf.createConnection(dbaddr, user, pass, "",10))
						{
							conn.Open();
							DataTable tableDbs = conn.GetSchema("Databases");
							int i = 0;
							if (tableDbs != null && tableDbs.Rows.Count > 0)
							{
								lstDBs = new string[tableDbs.Rows.Count];
								foreach (DataRow row in tableDbs.Rows)
								{
									// The first column of each schema row holds the database name,
									// and the array has one slot per row, so i ends at Rows.Count.
									lstDBs[i++] = row[0].ToString();
								}
							}
							conn.Close();
						}
					}
			}
			catch (Exception e)
			{
				throw e;
			}
			// Stays null, not an empty array, when the schema table is null or has no rows.
			return lstDBs;
		}

		public void Dispose()
		{
			
		}
	}
}
