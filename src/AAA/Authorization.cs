/*
 * Drives a station and user session against the database through stored procedures, each call
 * opening its own context from ModelFactory and reading results from output ObjectParameters,
 * where a DBNull output means failure. Session state lives in static AppCredentials properties and
 * the static credentials field, so calls follow an order: TryRegisterStation once,
 * TryAuthorizeStation to get stationID and stnACTlogID, TryLogin to get stkLogId and credentials,
 * then TryAuthModule and TryDeAuthModule, TryLogout and finally TryDeauthorizeStation. Each
 * teardown method clears its IDs only when the server confirms.
 */
using System;
using System.Data.Entity;
using System.Runtime.CompilerServices;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;

namespace SolviTec.AAA
{
	public class Authorization
	{
		/// <summary>
		/// Current logged-in user; null means no user session, which TryLogout answers with false
		/// and the module methods answer with an exception.
		/// </summary>
		public static AppCredentials credentials = null;
		public Authorization()
		{
		}
		
		
		/// <summary>
		/// Returns false without calling the server when no station GUID is stored; the stored GUID
		/// string must parse, or the Guid constructor throws.
		/// </summary>
		public static bool TryAuthorizeStation(byte sttpID)
		{
			bool ret = false;

			using (SELVAROEntities selvaroContext = DataFactories.ModelFactory.getSELVAROModel())
			{
				if (Preferences.stationGUID != null)
				{
					ObjectParameter stationIDParam = new ObjectParameter("stnID", typeof(short));
					ObjectParameter computerNameParam = new ObjectParameter("computerName", typeof(string));
					ObjectParameter stationNameParam = new ObjectParameter("nazivStanice", typeof(string));
					ObjectParameter stnACTlogIDParam = new ObjectParameter("stnACTlogID", typeof(int));
					Guid tmpGUID = new Guid(Preferences.stationGUID);
					selvaroContext.AuthStanicu(tmpGUID, sttpID, stationIDParam, computerNameParam, stationNameParam, stnACTlogIDParam);
					// Succeeds only when all four outputs came back; a partial answer leaves the
					// static station state unchanged.
					if (stationIDParam.Value != DBNull.Value && stnACTlogIDParam.Value != DBNull.Value &&
						 stationNameParam.Value != DBNull.Value && computerNameParam.Value != DBNull.Value)
					{
						ret = true;
						AppCredentials.stationID = (short)stationIDParam.Value;
						AppCredentials.stationName = (string)stationNameParam.Value;
						AppCredentials.stationCompName = (string)computerNameParam.Value;
						AppCredentials.stnACTlogID = (int)stnACTlogIDParam.Value;
						// When the stored computer name differs from this machine's name, the
						// server record is updated with the current machine name.
						if (AppCredentials.stationCompName != System.Environment.MachineName)
						{
							selvaroContext.StationNameChange(AppCredentials.stationID, System.Environment.MachineName, AppCredentials.stationName);
						}
					}
				}
			}
			return ret;
		}

		public static bool TryDeauthorizeStation()
		{
			bool ret = false;
			using (SELVAROEntities selvaroContext = DataFactories.ModelFactory.getSELVAROModel())
			{
				ObjectParameter logoutOKParam = new ObjectParameter("logoutOK", typeof(bool));
				// Unlike TryLogout, a missing station session is an error here, not a false
				// result.
				if (AppCredentials.stationID != null && AppCredentials.stnACTlogID != null)
				{
					selvaroContext.DeauthStanicu(AppCredentials.stationID.Value, AppCredentials.stnACTlogID.Value, logoutOKParam);
					if (logoutOKParam.Value != DBNull.Value)
					{
						// A false logoutOK keeps stationID and stnACTlogID set, so a later call
						// sends the same IDs.
						ret = (bool)logoutOKParam.Value;
						if (ret)
						{
							AppCredentials.stnACTlogID = null;
							AppCredentials.stationID = null;
						}
					}
				}
				else
				{
					throw new Exception("Stanica nije odjavljena sa sistema zbog toga što podaci o sesiji nisu ispravni ili ne postoje.");
				}
			}
			return ret;
		}

		public static bool TryRegisterStation(string stationName,byte sttpID)
		{
			bool ret = false;
			using (SELVAROEntities selvaroContext = DataFactories.ModelFactory.getSELVAROModel())
			{
				// A GUID is generated and saved on first registration; if it is still null
				// afterwards, the else branch throws.
				if (Preferences.stationGUID == null)
				{
					Preferences.generateAndSaveNewGUID();
				}
				if (Preferences.stationGUID != null)
				{
					Guid stationGUID = new Guid(Preferences.stationGUID);
					ObjectParameter stnIDParam = new ObjectParameter("stnID", typeof(short));
					selvaroContext.ZavediNovuStanicu(stationGUID, System.Environment.MachineName, stationName, sttpID, stnIDParam);
					// Registration does not set the static station state, so TryAuthorizeStation
					// is still needed afterwards.
					ret = (stnIDParam.Value != DBNull.Value);
				}
				else
				{
					throw new Exception("Pojavio se problem prilkom");
				}
			}
			return ret;
		}

		/// <summary>
		/// Checks a user against the server without changing any client session state.
		/// </summary>
		public static bool CheckCredentials(string User, string Pass, byte privID)
		{
			bool ret = false;
			using (SELVAROEntities selvaroContext = DataFactories.ModelFactory.getSELVAROModel())
			{
				int? stnACTlogID = AppCredentials.stnACTlogID;
				ObjectParameter uIDParam = new ObjectParameter("uID", typeof(short));
				ObjectParameter imeParam = new ObjectParameter("ime", typeof(string));
				ObjectParameter stkLogIDParam = new ObjectParameter("stkLogID", typeof(int));
				AppCredentials tmpCreds = new AppCredentials(User, Pass, privID);
				selvaroContext.AuthUser(tmpCreds.login, tmpCreds.phash, privID, stnACTlogID, uIDParam, imeParam, stkLogIDParam);
				// True when a user ID came back and the returned log ID is either absent or equal
				// to the current stkLogId: with stkLogId 42, an output of 42 passes and 43 fails;
				// a null stkLogId makes any returned log ID fail.
				ret = (uIDParam.Value != DBNull.Value && (stkLogIDParam.Value != DBNull.Value && (int)stkLogIDParam.Value == AppCredentials.stkLogId ||
					stkLogIDParam.Value == DBNull.Value));
			}
			return ret;
		}

		

		public static bool TryLogin(string User, string Pass, byte privID)
		{
			bool ret = false;
			using (SELVAROEntities selvaroContext = DataFactories.ModelFactory.getSELVAROModel())
			{
				// A null station log ID is passed on as is, so a login before TryAuthorizeStation
				// reaches the server without a station session.
				int? stnACTlogID = AppCredentials.stnACTlogID;
				ObjectParameter uIDParam = new ObjectParameter("uID", typeof(short));
				ObjectParameter imeParam = new ObjectParameter("ime", typeof(string));
				ObjectParameter stkLogIDParam = new ObjectParameter("stkLogID", typeof(int));
				AppCredentials tmpCreds = new AppCredentials(User, Pass, privID);
				selvaroContext.AuthUser(tmpCreds.login, tmpCreds.phash, privID, stnACTlogID, 
					uIDParam, imeParam, stkLogIDParam);
				// All three outputs must be present; only then are the user ID, name and log ID
				// stored, replacing any previous credentials.
				if ((uIDParam.Value != null && uIDParam.Value != DBNull.Value) && (stkLogIDParam.Value != null && stkLogIDParam.Value != DBNull.Value) &&
					(imeParam.Value != null && imeParam.Value != DBNull.Value) && (stkLogIDParam.Value != null && stkLogIDParam.Value != DBNull.Value))
				{
					tmpCreds.uID = (short)uIDParam.Value;
					tmpCreds.username = (string)imeParam.Value;
					tmpCreds.privID = privID;
					AppCredentials.stkLogId = (int)stkLogIDParam.Value;
					credentials = tmpCreds;
					ret = true;
				}
			}
			return ret;
		}

		public static bool TryLogout()
		{
			bool ret = false;
			// No user session gives false rather than an exception.
			if (credentials != null)
			{
				if (AppCredentials.stnACTlogID != null && AppCredentials.stkLogId != null)
				{
					using (SELVAROEntities selvaroContext = DataFactories.ModelFactory.getSELVAROModel())
					{
						ObjectParameter logoutOKParam = new ObjectParameter("logoutOK", typeof(bool));
						selvaroContext.DeauthUser(credentials.uID, AppCredentials.stkLogId, AppCredentials.stnACTlogID, logoutOKParam);
						if (logoutOKParam.Value != DBNull.Value)
						{
							ret = (bool)logoutOKParam.Value;
							// On success only the user session is cleared; the station session
							// stays for the next login.
							if (ret)
							{
								AppCredentials.stkLogId = null;
								credentials = null;
							}
						}
					}
				}
				else
				{
					throw new Exception("Odjava korisnika sa sistema nije uspela zbog toga što su podaci o sesiji neispravni ili ne postoje.");
				}
			}
			else
			{
				ret = false;
			}
			return ret;
		}


		public static bool TryAuthModule(DnevnikTipoviModula.TIPOVIMODULA tipModula)
		{
			bool ret = false;
			if (Authorization.credentials != null)
			{
				using (SELVAROEntities selvaroContext = DataFactories.ModelFactory.getSELVAROModel())
				{
					int? stkLogID = AppCredentials.stkLogId;
					short tmTipID = (short)tipModula;
					ObjectParameter stmodLogID = new ObjectParameter("stmodLogID", typeof(int));
					// Every failure here, including a null stkLogId or a missing output, leaves as
					// an InvalidOperationException carrying the inner message, so the method
					// either returns true or throws.
					try
					{
						selvaroContext.AuthModul(stkLogID.Value, tmTipID, stmodLogID);
						if (stmodLogID.Value != null && stmodLogID.Value != DBNull.Value)
						{
							Authorization.credentials.stmodLogID = (int)stmodLogID.Value;
							// The module type is kept so TryDeAuthModule can send it back to the
							// server.
							Authorization.credentials.logApModID = tmTipID;
							ret = true;
						}
						else
						{
							throw new InvalidOperationException("Autorizacija modula nije uspela zato što nisu dostavljeni ispravni podaci.");
						}
					}
					catch (Exception ex)
					{
						throw new InvalidOperationException("Autorizacija modula nije uspela na serveru. \n\r" + ex.Message);
					}

				}
			}
			else
			{
				throw new Exception("Autorizacija modula nije uspela zbog toga što su podaci o sesiji neispravni ili ne postoje.");
			}
			return ret;
		}

		public static bool TryDeAuthModule()
		{
			bool ret = false;
			if (Authorization.credentials != null)
			{
				// These IDs are passed as nullable values, so a missing module session reaches the
				// server as nulls.
				int? stmodLogID = Authorization.credentials.stmodLogID;
				short? tmTipID = Authorization.credentials.logApModID;
				int? stkLogID = AppCredentials.stkLogId;

				using (SELVAROEntities selvaroContext = DataFactories.ModelFactory.getSELVAROModel())
				{
					ObjectParameter logoutOKParam = new ObjectParameter("logoutOK", typeof(bool));
					try
					{
						selvaroContext.DeauthModul(stmodLogID,stkLogID,tmTipID,logoutOKParam);
						// Only an explicit true from the server clears the module IDs; false or a
						// missing output throws.
						if (logoutOKParam.Value != null && logoutOKParam.Value != DBNull.Value && (bool)logoutOKParam.Value)
						{
							Authorization.credentials.stmodLogID = null;
							Authorization.credentials.logApModID = null;
							ret = true;
						}
						else
						{
							throw new InvalidOperationException("DeAutorizacija modula nije uspela zato što nisu dostavljeni ispravni podaci.");
						}
					}
					catch (Exception ex)
					{
						throw new InvalidOperationException("DeAutorizacija modula nije uspela na serveru. \n\r" + ex.Message);
					}

				}
			}
			else
			{
				throw new Exception("DeAutorizacija modula nije uspela zbog toga što su podaci o sesiji neispravni ili ne postoje.");
			}
			return ret;
		}
	}
}
