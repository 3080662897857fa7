/*
 * Creates an SELVAROEntities context and opens then closes its connection to prove the server is
 * reachable; on failure the context is disposed and the error is wrapped.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Concurrent;

namespace SolviTec.DataFactories
{
	public class ModelFactory
	{

		public static SELVAROEntities getSELVAROModel()
		{
			SELVAROEntities model = null;
			try
			{
				model = new SELVAROEntities(Preferences.connectionString);
				model.Database.Connection.Open();
				model.Database.Connection.Close();
			}
			catch (Exception ex)
			{
				model?.Dispose();
				throw new Exception("Nije moguće otvoriti vezu sa bazom podataka na serveru.", ex);
			}
			return model;
		}
	}
}
