/*
 * Fills the barcode cache from PrijemiRazmena rows selected by prID, joined to BarKodovi on artID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;

namespace SolviTec.CrossReference
{
	public class PrijemiACR:ActiveCrossReference
	{
		public PrijemiACR()
		{

		}

		public override void loadBarcodeCache(int[] prIDs)
		{

			try
			{
				aer.WaitOne();
				// The old cache is emptied under the gate before querying, so entries from an
				// earlier call do not remain.
				barkodovi.Clear();
				using (SolviTec.SELVAROEntities selvaroCtx = DataFactories.ModelFactory.getSELVAROModel())
				{
					selvaroCtx.Configuration.AutoDetectChangesEnabled = false;
					selvaroCtx.Configuration.LazyLoadingEnabled = true;
					var PRE_BKOD = from por in selvaroCtx.PrijemiRazmena
								   where prIDs.Contains(por.prID)
								   join bkod in selvaroCtx.BarKodovi
									   on por.artID equals bkod.artID
								   select bkod;
					
					foreach (var bkod in PRE_BKOD)
					{
						// Duplicate barcode strings keep their first entry.
						if (!barkodovi.ContainsKey(bkod.barkod))
						{
							while(!barkodovi.TryAdd(bkod.barkod,new BarcodeCrossRef(bkod)))
							{
								System.Threading.Thread.SpinWait(100);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On any error the cache is left empty and the failure is rethrown wrapped.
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
