/*
 * Fills the barcode cache with every barcode of the articles in the PorudzbineRazmena rows
 * selected by the given pID values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolviTec.DataFactories;
using System.Data.Entity;
using System.Collections.Concurrent;
using System.Threading;

namespace SolviTec.CrossReference
{
	public class PorudzbineACR : CrossReference.ActiveCrossReference
	{
		public PorudzbineACR()
		{

		}

		public override void loadBarcodeCache(int[] pIDs)
		{

			try
			{
				aer.WaitOne();
				barkodovi.Clear();
				using (SolviTec.SELVAROEntities selvaroC = DataFactories.ModelFactory.getSELVAROModel())
				{
					selvaroC.Configuration.AutoDetectChangesEnabled = false;
					selvaroC.Configuration.LazyLoadingEnabled = true;
					// Rows are matched to BarKodovi on artID, so one article with several barcodes
					// adds several entries, and an empty pIDs array gives an empty cache.
					var PRE_BKOD =  from por in selvaroC.PorudzbineRazmena
									where pIDs.Contains(por.pID)
									join bkod in selvaroC.BarKodovi
										on por.artID equals bkod.artID
									select bkod;
					foreach (var bkod in PRE_BKOD)
					{
						// When the same barcode string comes back more than once, the first entry
						// is kept.
						if (!barkodovi.ContainsKey(bkod.barkod))
						{
							while(!barkodovi.TryAdd(bkod.barkod, new BarcodeCrossRef(bkod)))
							{
								System.Threading.Thread.SpinWait(100);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A failed load empties the cache so no partial set stays behind.
				if(barkodovi != null)
					barkodovi.Clear();
				throw new Exception("Lista barkodova nije pribavljena.", ex);
			}
			finally
			{
				aer.Set();
			}
		}
	}
}
