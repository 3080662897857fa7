/*
 * Creates unopened SqlConnection objects, either from the stored Preferences.SqlConnectionString
 * or from connection strings built by ConnectionStrings.composeSQLconSTR; callers open, close and
 * dispose them. The factory holds no state and its Dispose does nothing, so a using block around
 * it only scopes it.
 */
using System;

namespace SolviTec.DataFactories
{
	public class MSWSQLConnectionFactory:IDisposable
	{
		public MSWSQLConnectionFactory()
		{
		}

		public System.Data.SqlClient.SqlConnection createConnection()
		{
			string tmpSTR = null;
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				tmpSTR = Preferences.SqlConnectionString;
				// With no stored connection string the method returns null instead of throwing.
				if(tmpSTR != null)
				{
					conn = new System.Data.SqlClient.SqlConnection(tmpSTR);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return conn;
		}
		public void Dispose()
		{

		}

		/// <summary>
		/// Leaves the initial catalog empty, because a null dbname becomes an empty string, and
		/// takes the timeout from Preferences.ConnectionTimeout.
		/// </summary>
		internal System.Data.SqlClient.SqlConnection createConnection(string dbaddr, string user, string pass)
		{
			string tmpSTR = null;
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				tmpSTR = ConnectionStrings.composeSQLconSTR(dbaddr, null, user, pass, Preferences.ConnectionTimeout, "SELVARO2");
				if (tmpSTR != null)
				{
					conn = new System.Data.SqlClient.SqlConnection(tmpSTR);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return conn;
		}

		internal System.Data.SqlClient.SqlConnection createConnection(string dbaddr, string user, string pass, string dbname)
		{
			string tmpSTR = null;
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				tmpSTR = ConnectionStrings.composeSQLconSTR(dbaddr, dbname, user, pass, Preferences.ConnectionTimeout, "SELVARO2");
				if (tmpSTR != null)
				{
					conn = new System.Data.SqlClient.SqlConnection(tmpSTR);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return conn;
		}

		/// <summary>
		/// Same as the overload above, but with a caller-given connect timeout in seconds.
		/// </summary>
		internal System.Data.SqlClient.SqlConnection createConnection(string dbaddr, string user, string pass, string dbname, int timeout)
		{
			string tmpSTR = null;
			System.Data.SqlClient.SqlConnection conn = null;
			try
			{
				tmpSTR = ConnectionStrings.composeSQLconSTR(dbaddr, dbname, user, pass, timeout, "SELVARO2");
				if (tmpSTR != null)
				{
					conn = new System.Data.SqlClient.SqlConnection(tmpSTR);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return conn;
		}
	}
}
