using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using System.Threading;
using SolviTec.DataFactories;
using System.Data.SqlClient;
using System.Data;

namespace SolviTec.SELVAROArtikli
{
    /// <summary>
    /// Klasa gde se čuvaju deklaracije u kešu. 
    /// Pribavlja sve deklaracije koje su odeljene u stanje prijema, koje se odeljaju od roditelja.
    /// Koristi se u modulu Prodaja gde kasa koja nije pripremilac, ne učitava sve deklaracije. 
    /// Ukoliko artikal nije u aktivnim deklaracijama, uvek postoji opcija da se čita iz međumagacina. 
    /// </summary>
    public abstract class AktivneDeklaracije:IDisposable
    {
        /// <summary>
        /// Keš odeljenih deklaracija. 
        /// Prestanak odeljenosti deklaracije, unutar aplikacije poništava deklaraciju. 
        /// </summary>
        public ConcurrentDictionary<int, DeklaracijaData> DeklaracijeCache { get { return deklaracije; } }
        /// <summary>
        /// Created signalled; used as a single-entry lock so only one cache or database access runs
        /// at a time.
        /// </summary>
        protected AutoResetEvent aer;
        protected ConcurrentDictionary<int, DeklaracijaData> deklaracije=null;
        private bool disposing = false;
        /// <summary>
        /// Konstruktor. 
        /// </summary>
        public AktivneDeklaracije()
        {
            aer = new AutoResetEvent(true);
            deklaracije = new ConcurrentDictionary<int, DeklaracijaData>();
        }
        /// <summary>
        /// Subclasses fill the cache from the database for the given IDs.
        /// </summary>
        public abstract void loadDeklaracijeCache(int[] IDs);
        public abstract void registrujDeklaraciju(DeklaracijaData deklaracija);
        /// <summary>
        /// Uzimanje deklaracije za artikal. Prvo u kešu, pa ako nema u bazi. 
        /// </summary>
        /// <param name="artID">artikal za koji se traži</param>
        /// <returns>Podatak sa deklaracijom.</returns>
        public DeklaracijaData getDeklaracijaByArtID(int artID,short? kodJID, short? tipID)
        {
            DeklaracijaData ddekl = getDeklaracijaByArtIDFromCache(artID, kodJID, tipID);
            // A cache miss includes an entry removed for a kodJID or tipID mismatch, so a changed
            // label is reloaded.
            if (ddekl == null)
            {
               ddekl=getDeklaracijaByArtIDFromDB( artID, kodJID, tipID);
            }
            return ddekl;
        }
        /// <summary>
        /// Pribavlja se deklaracija iz keša u memoriji.
        /// </summary>
        /// <param name="artID">artikal za koji je neophodna deklaracija.</param>
        /// <returns>Vraća se deklaracija ukoliko u kešu postoji podatak.</returns>
        public DeklaracijaData getDeklaracijaByArtIDFromCache(int artID,short? kodJID,short? tipID)
        {
            // Blocks until no other cache or database call holds the event, and releases it in
            // finally even on failure.
            DeklaracijaData ddekl = null;
            
            aer.WaitOne();
            try
            {
                // A null on both sides counts as equal, and null against a value as different.
                if (deklaracije.ContainsKey(artID))
                {
                    while (!deklaracije.TryGetValue(artID, out ddekl)) Thread.SpinWait(10);
                    //provera ukoliko se deklaracija promenila u memoriji
                    if(ddekl.kodJID != kodJID || ddekl.tipID != tipID)
                    {
                        while (!deklaracije.TryRemove(artID, out ddekl)) Thread.SpinWait(10);
                        // A stale entry is both removed and reported as a miss, so the caller goes
                        // to the database.
                        ddekl = null;
                    }
                    
                }
            }
            catch (Exception ex) { throw ex; }
            finally{aer.Set();}
            return ddekl;
        }
        /// <summary>
        /// Pribavlja sve deklaracije iz baze. Koristi se za srvis prodaje da bi proverio da li su pozicije deklarisane. 
        /// </summary>
        /// <returns>Lista deklaracija za svaki artikal koji se nalaze u S orgjedinici gde je stanje prijem.</returns>
        public List<DeklaracijaData> getSveDeklaracijePoArtiklima()
        {
            List<DeklaracijaData> decls = null;
            
            using (MSWSQLConnectionFactory konfak = new MSWSQLConnectionFactory())
            {
                using (SqlConnection conn = konfak.createConnection())
                {
                    conn.Open();
                    using (SqlCommand comm=new SqlCommand())
                    {
                        comm.Connection = conn;
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.CommandText = "SELVARO_P_PribaviDeklZaSveArt";
                        // Ordinal numbers follow the order of the rows, starting at 0.
                        int ii = 0;
                        // The reader has no using block; it closes with the connection at the end
                        // of this block.
                        SqlDataReader sdr = comm.ExecuteReader();
                        if(sdr.HasRows)
                        {
                            decls = new List<DeklaracijaData>();
                            int artIDi = sdr.GetOrdinal("artID");
                            int artikali = sdr.GetOrdinal("artikal");
                            int opisi = sdr.GetOrdinal("opis");
                            int adrPolicei = sdr.GetOrdinal("adrpolice");
                            int adrPolice2i = sdr.GetOrdinal("adrpolice2");
                            int ProizvOpisi = sdr.GetOrdinal("ProizvOpis");
                            // The supplier name column feeds proizvodjac (producer).
                            int proizvodjaci = sdr.GetOrdinal("nazivDobavljaca");
                            int zemljaPorekla = sdr.GetOrdinal("nazivDrzave");
                            int brojBarkoda=sdr.GetOrdinal("barkod");
                            while(sdr.Read())
                            {
                                DeklaracijaData newdecl = new DeklaracijaData()
                                {
                                    artID = sdr.IsDBNull(artIDi)?0:sdr.GetInt32(artIDi),
                                    artikal=sdr.IsDBNull(opisi)?null:sdr.GetString(opisi),
                                    artikalno=sdr.IsDBNull(artikali)?null:sdr.GetString(artikali),
                                    barkodstr = sdr.IsDBNull(brojBarkoda)?null:sdr.GetString(brojBarkoda),
                                    brojPolice=sdr.IsDBNull(adrPolicei)?null:sdr.GetString(adrPolicei),
                                    brojPolice2=sdr.IsDBNull(adrPolice2i)?null:sdr.GetString(adrPolice2i),
                                    ordinal=ii++,
                                    primena=sdr.IsDBNull(ProizvOpisi)?null:sdr.GetString(ProizvOpisi),
                                    proizvodjac=sdr.IsDBNull(proizvodjaci)?null:sdr.GetString(proizvodjaci),
                                    zemlja=sdr.IsDBNull(zemljaPorekla)?null:sdr.GetString(zemljaPorekla)
                                };
                                decls.Add(newdecl);
                            }
                        }
                    }
                    conn.Close();conn.Dispose();
                }
            }
            return decls;
        }
        /// <summary>
        /// Pribavlja se najsvežija deklaracija za artikal.
        /// </summary>
        /// <param name="artID">Artikal za koji se traži najsvežija deklaracija.</param>
        /// <returns>Deklaracija najsvežija za artikal ili null. </returns>
        public DeklaracijaData getDeklaracijaByArtIDFromDB(int artID,short? kodJID,short? tipID)
        {
            DeklaracijaData ddekl = null;
          
            aer.WaitOne();
            try
            {

                // This waits on aer itself; calling it from inside getDeklaracijaByArtIDFromCache
                // would deadlock, since the event allows one holder.
                using (SELVAROEntities mmod = ModelFactory.getSELVAROModel())
                {
                    mmod.Configuration.AutoDetectChangesEnabled = false;
                    mmod.Configuration.LazyLoadingEnabled = true;
                    // The procedure takes kodJID but not tipID; tipID is copied from the request,
                    // so the next cache check for the same pair matches.
                    var ldekl = mmod.SELVARO_P_GetDeklaracijaByArtID(artID,kodJID);
                    var newdeklaracija = ldekl.FirstOrDefault();
                    if (newdeklaracija != null)
                    {

                        ddekl = new DeklaracijaData()
                        {
                            artID = newdeklaracija.artID,
                            artikal = newdeklaracija.opis,
                            artikalno = newdeklaracija.artikal,
                            barkodstr = null,
                            brojPolice = newdeklaracija.adrpolice,
                            brojPolice2 = newdeklaracija.adrpolice2,
                            ordinal = 0,
                            primena = newdeklaracija.ProizvOpis,
                            proizvodjac = newdeklaracija.dobavljac,
                            zemlja = newdeklaracija.drzava,
                            tipID=tipID,
                            kodJID=newdeklaracija.kodJID
                        };
                        // An existing entry is left in place, not replaced; the fresh label is
                        // still returned.
                        if(!deklaracije.ContainsKey(ddekl.artID))
                        while (!deklaracije.TryAdd(ddekl.artID, ddekl)) System.Threading.Thread.SpinWait(10);
                    }
                    mmod.Dispose();
                }
            }
            catch (Exception ex) { throw ex; }
            finally { aer.Set(); }
            return ddekl;
        }
        /// <summary>
        /// Vrši oslobađanje svih promenljivih u klasi. 
        /// </summary>
        public void Dispose()
        {
            if (!disposing)
            {
                disposing = true;
                deklaracije.Clear();
                aer.Dispose();
            }
        }
        /// <summary>
        /// sve means no filter; danas filters to today's registrations; trenutno uses the in-memory
        /// cache instead of the database.
        /// </summary>
        public enum klasifPoVrem:int { sve=0,danas,trenutno}
        public enum klasifPoStanjuStp:int { sve=0,odstampano,neodstampano}
    }
    
}
