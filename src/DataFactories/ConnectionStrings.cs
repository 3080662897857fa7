using System;

namespace SolviTec.DataFactories
{
	//klasa za kreiranje stringova za konekciju sa SQL-om
	public class ConnectionStrings
	{
		private const string _EntityProvider = "System.Data.SqlClient";
		// Metadata used by the data provider - note: you do not need the provider name in the Metadata URL
		private const string _EntityMetadata = "res://*/SELVAROEntities.csdl" + "|res://*/SELVAROEntities.ssdl" + "|res://*/SELVAROEntities.msl";
		/// <summary>
		/// Formatira konekcioni string u odgovarajuci format za SQL serverv.
		/// </summary>
		public static string composeSQLconSTR(string dbaddr, string dbname, string dbuser, string dbpass, int connectionTimeout, string appName)
		{
			string tmp = null;
			System.Data.SqlClient.SqlConnectionStringBuilder SQLCB = new System.Data.SqlClient.SqlConnectionStringBuilder();
			try
			{
				SQLCB.DataSource = dbaddr;
				SQLCB.ApplicationName = appName;
				SQLCB.UserID = dbuser;
				SQLCB.Password = dbpass;
				SQLCB.Encrypt = false;
				SQLCB.AsynchronousProcessing = true;
				SQLCB.ConnectTimeout = connectionTimeout;
				// A null dbname becomes an empty catalog, so SQL Server uses the login's default
				// database.
				SQLCB.InitialCatalog = (dbname == null) ? string.Empty : dbname;

				SQLCB.Pooling = false;

				SQLCB.PersistSecurityInfo = true;

				tmp = SQLCB.ToString();
				
			}
			catch (Exception ex)
			{
				tmp = null;
				throw ex;
			}
			finally
			{
				// tmp already holds the built string, so clearing the builder does not affect the
				// result.
				SQLCB.Clear();
				SQLCB = null;
			}
			return tmp;
		}
		//konvertuje SQL konekcioni string u parametarski entity framework konekcioni string
		public static string composeConSTR(string SQLConstr)
		{
			string tmp = null;
			System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder eConSTR = new System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder();
			try
			{
				// A null SQL string returns null rather than throwing.
				if (SQLConstr != null)
				{
					eConSTR.Provider = _EntityProvider;
					// Set the provider-specific connection string
					eConSTR.ProviderConnectionString = SQLConstr;
					// Set the Metadata location.
					eConSTR.Metadata = _EntityMetadata;
					
					tmp = eConSTR.ToString();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				eConSTR.Clear();
				eConSTR = null;
			}
			return tmp;
		}

		
	}
}
