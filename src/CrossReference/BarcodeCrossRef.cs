/*
 * Links a barcode to its article, barcode row and unit IDs; gotBarkod marks whether the link was
 * resolved.
 */
namespace SolviTec.CrossReference
{
	public class BarcodeCrossRef
	{
		private bool refOK = false;
		public bool gotBarkod
		{
			get { return refOK; }
			set { refOK = value; }
		}
		public int artID
		{
			get;
			set;
		}
		public int barkodID
		{
			set;
			get;
		}
		public string barkod
		{
			set;
			get;
		}
		public short jmID
		{
			set;
			get;
		}

		public BarcodeCrossRef()
		{
		}

		/// <summary>
		/// Creates an unresolved reference carrying only the barcode, used as the not-found result.
		/// </summary>
		public BarcodeCrossRef(string BarKod)
		{
			this.barkod = BarKod;
		}

		/// <summary>
		/// Copies a BarKodovi entity and marks the reference resolved.
		/// </summary>
		public BarcodeCrossRef(BarKodovi BarkodEnt)
		{
			artID = BarkodEnt.artID;
			barkodID = BarkodEnt.barkodID;
			barkod = BarkodEnt.barkod;
			jmID = BarkodEnt.jmID;
			this.refOK = true;
		}

		public BarcodeCrossRef(int ArtikalID, string ArtikalNo, int BarkodID, string Barkod, short jedmID)
		{
			artID = ArtikalID;
			barkodID = BarkodID;
			barkod = Barkod;
			jmID = jedmID;
			this.refOK = true;
		}
	}
}
