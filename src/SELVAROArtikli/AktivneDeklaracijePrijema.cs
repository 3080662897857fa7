/*
 * Lists declarations filtered by print state and registration time, taken either from a database
 * view or from the in-memory cache of the base class, and registers a declaration through a stored
 * procedure. getDeklaracijaByKlasifikator returns one entry per article ID, or null when nothing
 * matches. registrujDeklaraciju holds the shared aer event for the whole database call, so it
 * cannot overlap with the base class cache and database lookups that wait on the same event.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using SolviTec.DataFactories;

namespace SolviTec.SELVAROArtikli
{
    /// <summary>
    /// Klasa gde se čuvaju deklaracije u kešu. 
    /// Pribavlja sve deklaracije koje su odeljene u stanje prijema, koje se odeljaju od roditelja.
    /// Koristi se u modulu Prodaja gde kasa koja nije pripremilac, ne učitava sve deklaracije. 
    /// Ukoliko artikal nije u aktivnim deklaracijama, uvek postoji opcija da se čita iz međumagacina. 
    /// </summary>
    public partial class AktivneDeklaracijePrijema:AktivneDeklaracije
    {
        /// <summary>
        /// Metoda za učitavanje iz baze deklaracija u zavisnost od postavljene klasifikacije po
        /// stanju štampe i vremenu registracije. 
        /// </summary>
        /// <param name="kvremenu">parametar klasifikacije po vremenu registracije iz enuma klasifPoVrem</param>
        /// <param name="kstamp">parametar klasifikacije po stanju štampe iz enuma klasifPoStanjuStp</param>
        /// <returns>Lista deklaracija koje zadovoljavaju uslov.</returns>
        public List<DeklaracijaData> getDeklaracijaByKlasifikator(AktivneDeklaracije.klasifPoVrem kvremenu, AktivneDeklaracije.klasifPoStanjuStp kstamp)
        {
            List<DeklaracijaData> ddatas = null;
            int brojac_dekl = 0;
            // trenutno reads only the in-memory cache. sve and danas query the view and never
            // touch the cache.
            if (kvremenu != AktivneDeklaracije.klasifPoVrem.trenutno)
            {
                using (SELVAROEntities mmod = ModelFactory.getSELVAROModel())
                {
                    mmod.Configuration.AutoDetectChangesEnabled = false;
                    mmod.Configuration.LazyLoadingEnabled = false;
                    mmod.Configuration.ProxyCreationEnabled = false;
                    IQueryable<SELVARO_VW_PrijemiDeklaracije> lddekl = mmod.SELVARO_VW_PrijemiDeklaracije;
                    switch (kstamp)
                    {
                        // For sve, no print filter is added, so printed and unprinted rows both
                        // pass.
                        case klasifPoStanjuStp.odstampano: lddekl = lddekl.Where(i => i.printed == true); break;
                        case klasifPoStanjuStp.neodstampano: lddekl = lddekl.Where(i => i.printed == false); break;
                        default: break;
                    }
                    if (kvremenu == AktivneDeklaracije.klasifPoVrem.danas)
                    {
                        // DateTime.Today is local midnight: a call at 15:00 keeps rows registered
                        // from 00:00 that day onward.
                        lddekl = lddekl.Where(i => i.timestamp >= DateTime.Today);
                    }
                    // Grouping by artID and taking FirstOrDefault of each group gives one entry
                    // per article. No ordering is applied, so which row of a group is used is left
                    // to the query.
                    var loddekl = lddekl.GroupBy(i => i.artID);
                    // When no row matches, the method returns null rather than an empty list.
                    if (loddekl.Any())
                    {
                        ddatas = new List<DeklaracijaData>();
                        foreach (var g in loddekl)
                        {
                            var vddekl = g.FirstOrDefault();
                            // ordinal counts up from 0 in the order the groups are enumerated, so
                            // three groups get 0, 1 and 2.
                            DeklaracijaData ddekl = new DeklaracijaData()
                            {
                                artID = vddekl.artID,
                                artikal = vddekl.opis,
                                artikalno = vddekl.artikal,
                                barkodstr = vddekl.barkod,
                                brojPolice = vddekl.adrpolice,
                                brojPolice2 = vddekl.adrpolice2,
                                ordinal = brojac_dekl++,
                                primena = vddekl.ProizvOpis,
                                proizvodjac = vddekl.nazivDobavljaca,
                                zemlja = vddekl.nazivDrzave
                            };
                            ddatas.Add(ddekl);
                        }
                    }
                }
            }
            else
            {
                // A null or empty cache leaves the result null.
                if (DeklaracijeCache != null && DeklaracijeCache.Count > 0)
                {
                    IEnumerable<DeklaracijaData> lddekl = DeklaracijeCache.Values;
                    switch (kstamp)
                    {
                        case klasifPoStanjuStp.odstampano: lddekl = lddekl.Where(i => i.odstampana==true); break;
                        case klasifPoStanjuStp.neodstampano: lddekl = lddekl.Where(i => i.odstampana==false); break;
                        default: break;
                    }
                    if (lddekl.Any())
                    {
                        // Duplicates are removed with the given comparer, and the first item of
                        // each equal group is kept.
                        ddatas = lddekl.Distinct(new DeklaracijaData.KomparatorByArtID()).ToList();
                    }
                    else ddatas = null;
                }
            }
            return ddatas;
        }

        public override void registrujDeklaraciju(DeklaracijaData deklaracija)
        {
            try
            {
                // The wait is inside the try, so the finally block releases the event even if
                // opening the connection or running the command throws.
                aer.WaitOne();
                using (MSWSQLConnectionFactory konfak = new MSWSQLConnectionFactory())
                {
                    using (SqlConnection conn = konfak.createConnection())
                    {
                        conn.Open();
                        using (SqlCommand comm = new SqlCommand())
                        {
                            comm.Connection = conn;
                            comm.CommandText = "SELVARO_P_RegistrujDeklaracijuPrijema";
                            comm.CommandType = CommandType.StoredProcedure;
                            comm.CommandTimeout = 60;
                            SqlParameter vbarkodID = new SqlParameter("barkodID", SqlDbType.Int);
                            SqlParameter vpraID = new SqlParameter("praID", SqlDbType.Int);
                            SqlParameter vkopija = new SqlParameter("kopija", SqlDbType.SmallInt);
                            SqlParameter vtimestamp = new SqlParameter("timestamp", SqlDbType.DateTime);
                            SqlParameter vprinted = new SqlParameter("printed", SqlDbType.Bit);
                            SqlParameter vdkdID = new SqlParameter("dkID", SqlDbType.Int);
                            vdkdID.Direction = ParameterDirection.Output;
                            // When bkID is 0, barkodID keeps no value set.
                            if (deklaracija.bkID!=0) vbarkodID.Value=deklaracija.bkID;
                            vpraID.Value = deklaracija.praID;
                            vkopija.Value = deklaracija.brojKopija;
                            // The registration time is the local clock of this machine, not the
                            // server's.
                            vtimestamp.Value = DateTime.Now;
                            vprinted.Value = deklaracija.odstampana;
                            comm.Parameters.AddRange(new SqlParameter[] {vbarkodID, vpraID, vkopija, vtimestamp, vprinted, vdkdID });
                            comm.ExecuteNonQuery();
                        }
                        conn.Close();conn.Dispose();
                    }
                }
            }
            catch (Exception e) { throw new Exception("Deklaracija nije registrovana.", e); }
            finally { aer.Set(); }
        }
        
    }
}
