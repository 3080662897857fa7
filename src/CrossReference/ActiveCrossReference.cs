/*
 * Keeps a per-instance cache from barcode string to BarcodeCrossRef, filled by subclasses through
 * loadBarcodeCache, and falls back to stored procedures when a barcode is not cached. Every method
 * that touches the cache or the database waits on the aer gate first and releases it in finally,
 * so loads, lookups and clears on one instance run one at a time. Dispose clears the cache, sets
 * the field to null and disposes the gate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Concurrent;
using System.Threading;
using System.Data.SqlClient;
using SolviTec.DataFactories;

namespace SolviTec.CrossReference
{
	public abstract class ActiveCrossReference:IDisposable
	{
		/// <summary>
		/// Started signaled, it works as a lock: WaitOne lets one caller in and resets it, and Set
		/// lets the next one in.
		/// </summary>
		protected AutoResetEvent aer;
		public ConcurrentDictionary<string, BarcodeCrossRef> BarkodCache
		{
			get
			{ 
				return barkodovi; 
			}
		}
		protected ConcurrentDictionary<string, BarcodeCrossRef> barkodovi = null;
		protected bool disposing = false;
		/// <summary>
		/// The implementations in PorudzbineACR and PrijemiACR clear and refill the cache while
		/// holding aer.
		/// </summary>
		public abstract void loadBarcodeCache(int[] prIDs);

		protected ActiveCrossReference()
		{
			aer = new AutoResetEvent(true);
			barkodovi = new ConcurrentDictionary<string, BarcodeCrossRef>();
		}
		public void clearBarcodeCache()
		{
			try
			{
				// Waits for any running load or lookup before clearing.
				aer.WaitOne();
				if (barkodovi != null)
					barkodovi.Clear();
			}
			catch(Exception ex)
			{
				throw new Exception("Lista barkodova nije ispražnjena.",ex);
			}
			finally
			{
				aer.Set();
			}
		}
		/// <summary>
		/// Looks only in the cache: a blank barcode, an empty cache or a miss all give null, with
		/// no database call.
		/// </summary>
		public int? getArtikalID(string barkod)
		{
			int? artID = null;
			BarcodeCrossRef bcr = null;
			
			
			if (barkod != null && barkod.Trim() != "")
			{
					aer.WaitOne();
					try
					{
						
						if (barkodovi != null && barkodovi.Count > 0)
						{
							if (barkodovi.ContainsKey(barkod))
							{
								while (!barkodovi.TryGetValue(barkod, out bcr))
								{
									Thread.SpinWait(100);
								}
							}
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Barkod nije očitan iz lokalnog skladišta podataka.", ex);
					}
					finally
					{
						aer.Set();
					}
					if (bcr != null)
						artID = bcr.artID;
			}
			
			return artID;
		}

		/// <summary>
		/// Returns a cached entry, else the database result; a null or blank barcode skips the gate
		/// and returns an unresolved BarcodeCrossRef with gotBarkod false.
		/// </summary>
		public BarcodeCrossRef getBarcodeRef(string barkod)
		{
			BarcodeCrossRef bcr;

			if (barkod != null && barkod.Trim() != "")
			{
				aer.WaitOne();
				try
				{
					if (barkodovi != null && barkodovi.Count > 0)
					{
						if (barkodovi.ContainsKey(barkod))
						{
							while (!barkodovi.TryGetValue(barkod, out bcr))
							{
								Thread.SpinWait(100);
							}
						}
						else
						{
							// The database query runs while the gate is held, so other lookups
							// wait for it, and its result is not added to the cache.
							bcr = getBarcodeFromDB(barkod);
						}
					}
					else
					{
						bcr = getBarcodeFromDB(barkod);
					}
				}
				catch (Exception ex)
				{
					bcr = null;
					throw new Exception("Barkod nije očitan iz lokalnog skladišta podataka.", ex);
				}
				finally
				{
					aer.Set();
				}
			}
			else
			{
				bcr = new BarcodeCrossRef(barkod);
			}
			return bcr;
		}

		/// <summary>
		/// Calls SELVARO_P_FindBarcode with the barcode and three output parameters; a DBNull artID
		/// means not found and yields an unresolved reference, otherwise all three outputs are read
		/// and gotBarkod is set.
		/// </summary>
		protected BarcodeCrossRef getBarcodeFromDB(string barkod)
		{
			BarcodeCrossRef BC;
			using (DataFactories.MSWSQLConnectionFactory MSWCF = new MSWSQLConnectionFactory())
			{
				using (SqlConnection sqlc = MSWCF.createConnection())
				{
					sqlc.Open();
					using (SqlCommand cmd = new SqlCommand())
					{
						cmd.CommandText = "SELVARO_P_FindBarcode";
						cmd.Connection = sqlc;
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						SqlParameter bkSQLParam = new SqlParameter("barkod", barkod);
						SqlParameter barkodIDSQLParam = new SqlParameter("barkodID", System.Data.SqlDbType.Int);
						SqlParameter artIDSQLParam = new SqlParameter("artID", System.Data.SqlDbType.Int);
						SqlParameter jmIDSQLParam = new SqlParameter("jmID", System.Data.SqlDbType.SmallInt);

						barkodIDSQLParam.Direction = System.Data.ParameterDirection.Output;
						artIDSQLParam.Direction = System.Data.ParameterDirection.Output;
						jmIDSQLParam.Direction = System.Data.ParameterDirection.Output;
						cmd.Parameters.Add(bkSQLParam);
						cmd.Parameters.Add(barkodIDSQLParam);
						cmd.Parameters.Add(artIDSQLParam);
						cmd.Parameters.Add(jmIDSQLParam);
						cmd.ExecuteNonQuery();
						if (artIDSQLParam.Value != DBNull.Value)
						{
							BC = new BarcodeCrossRef()
							{
								artID = (int)artIDSQLParam.Value,
								barkodID = (int)barkodIDSQLParam.Value,
								jmID = (short)jmIDSQLParam.Value
							};
							BC.barkod = barkod;
							BC.gotBarkod = true;
						}
						else
						{
							BC = new BarcodeCrossRef(barkod);
						}
					}
					sqlc.Close();
				}
			}
			return BC;
		}



		/// <summary>
		/// Queries all barcodes of one article straight from the database; the local list hides the
		/// cache field, so the cache is not changed.
		/// </summary>
		public List<BarcodeCrossRef> findBarcodeForArtID(int artID)
		{
			List<BarcodeCrossRef> barkodovi = null;
			try
			{
				aer.WaitOne();
				using (DataFactories.MSWSQLConnectionFactory MSWCF = new MSWSQLConnectionFactory())
				{
					using (SqlConnection sqlc = MSWCF.createConnection())
					{
						sqlc.Open();
						using (SqlCommand cmd = new SqlCommand())
						{
							cmd.CommandText = "SELVARO_P_FindBarcodesByArtID";
							cmd.Connection = sqlc;
							cmd.CommandType = System.Data.CommandType.StoredProcedure;
							SqlParameter artIDSQLParam = new SqlParameter("artID", artID);
							cmd.Parameters.Add(artIDSQLParam);

							using (SqlDataReader rdr = cmd.ExecuteReader())
							{
								// With no rows the method returns null, not an empty list.
								if (rdr != null && rdr.HasRows)
								{
									barkodovi = new List<BarcodeCrossRef>();
									int bcID = rdr.GetOrdinal("barkod");
									int barkodIDID = rdr.GetOrdinal("barkodID");
									int artIDID = rdr.GetOrdinal("artID");
									int jmID = rdr.GetOrdinal("jmID");
									while (rdr.Read())
									{
										BarcodeCrossRef bcr = new BarcodeCrossRef();
										bcr.artID = rdr.GetInt32(artIDID);
										bcr.barkod = rdr.GetString(bcID);
										bcr.barkodID = rdr.GetInt32(barkodIDID);
										bcr.jmID = rdr.GetInt16(jmID);
										barkodovi.Add(bcr);
									}
								}
							}
						}
						sqlc.Close();
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Barkod nije očitan iz lokalnog skladišta podataka.", ex);
			}
			finally
			{
				aer.Set();
			}
			return barkodovi;
		}

		// Public implementation of Dispose pattern callable by consumers.
		public void Dispose()
		{
			// The disposing flag makes a second Dispose call do nothing.
			if (!disposing)
			{
				disposing = true;
				if (barkodovi != null)
				{
					barkodovi.Clear();
					barkodovi = null;
				}
				aer.Dispose();
			}
		}
	}
}
