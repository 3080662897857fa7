/*
 * Holds one user's identity and module session IDs per instance, while the static properties keep
 * the station and user-session IDs that Authorization sets and shares across the whole process.
 */
namespace SolviTec.AAA
{
	public class AppCredentials
	{
		public short uID
		{
			get;
			set;
		}
		public string login
		{
			get;
			set;
		}
		public string phash
		{
			get;
			set;
		}
		public string username
		{
			get;
			set;
		}
		public byte privID
		{
			get;
			set;
		}
		public int? stmodLogID
		{
			get;
			set;
		}
		public short? logApModID
		{
			get;
			set;
		}
		
		public static int? stkLogId
		{
			get;
			set;
		}
		public static int? stnACTlogID
		{
			get;
			set;
		}
		public static short? stationID
		{
			get;
			set;
		}
		public static string stationName
		{
			get;
			set;
		}
		public static string stationCompName
		{
			get;
			set;
		}
		public AppCredentials()
		{
        }

		/// <summary>
		/// Stores only the hash of Password, computed by CryptoUtils.Hash, not the plain text.
		/// </summary>
		public AppCredentials(string Login, string Password, byte PrivilegeID)
		{
			login = Login;
			phash = CryptoUtils.Hash(Password);
			privID = PrivilegeID;
		}
	}
}
