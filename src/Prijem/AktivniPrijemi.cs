/*
 * Keeps the goods receipts of a supplier delivery open at a station and books scanned or corrected
 * quantities on their lines, also drawing them from a pallet when one is active. syncOrders or
 * loadOrders fill prijemi with the receipts of a delivery number and set each to status 2.
 * ubaciArtikal, ubaciArtikalByArtNo and azurirajArtikal then raise primljeno on lines in allLines,
 * add pallet removal rows through UpdatePaleta, save, and log the change through a stored
 * procedure. closeOrders sets loaded receipts from status 2 to 3, and zakljuciListe sets them to
 * 4. Several public methods share one Entity Framework context and take turns on the
 * AutoResetEvent aer, while the direct allocation sync loop polls the database on a context of its
 * own in the background.
 */
using SolviTec.AAA;
using SolviTec.DataFactories;
using SolviTec.Retdata;
using static SolviTec.Retdata.Rezultat;
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Data.Entity.Core.Objects;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;
using BasicUtils;
using Z.EntityFramework.Plus;

namespace SolviTec.Prijem
{
    public class AktivniPrijemi
    {
        /// <summary>
        /// Created signaled, so it works as a non-reentrant lock: methods call WaitOne on entry and
        /// Set in finally. A method holding it must not call another method that also waits on it,
        /// or the thread blocks; loadOrders calls closeOrders and syncOrders in sequence, each
        /// taking and releasing it in turn.
        /// </summary>
        private AutoResetEvent aer;
        /// <summary>
        /// Context shared by the methods of this object; it tracks loaded receipts, lines, pallets
        /// and pending removal rows, so one SaveChanges writes them all together. closeOrders
        /// disposes it and creates a new one. The background sync loop does not use it.
        /// </summary>
        private SELVAROEntities model;
        /// <summary>
        /// Loaded receipts keyed by prID; syncOrders adds to it and closeOrders empties it entry by
        /// entry.
        /// </summary>
        private Dictionary<int, PrijemiSignalling> prijemi;
        /// <summary>
        /// Direct allocation entries per artID; loadDirektnaOdvajanja appends only to keys already
        /// present, and RunOdvajanjeSync overwrites quantities in place.
        /// </summary>
        private Dictionary<int, List<DirektnoOdvajanjeModel>> odvajanja;
        /// <summary>
        /// Receipt lines that scans are booked against; ubaciArtikal and getLinesFormArtNo search
        /// it, and syncOrders and closeOrders empty it.
        /// </summary>
        private BindingList<PrijemKomplet> allLines;
        /// <summary>
        /// The running sync loop, or null when none runs; StartOdvajanjeSync starts a loop only
        /// while this is null, and the loop's continuation sets it back to null.
        /// </summary>
        private Task OdvSyncTask;
        /// <summary>
        /// Cancels the sync loop; null whenever no loop runs.
        /// </summary>
        private CancellationTokenSource OdvCTS;
        /// <summary>
        /// Set by syncOrders when pallets exist for the delivery's priDobID; while true and no
        /// pallet is loaded, the booking methods refuse with PotrebnoUcitatiPaletu until
        /// ucitajPaletu is called.
        /// </summary>
        public bool postojePalete { get; set; }
        /// <summary>
        /// The single active pallet, or null. While it is set, each booked quantity is also taken
        /// off this pallet through UpdatePaleta.
        /// </summary>
        public Palete Paleta { get; set; }
        /// <summary>
        /// Items of the active pallet keyed by artID; UpdatePaleta uses it to find the item for a
        /// line's article.
        /// </summary>
        public Dictionary<int, PaleteArtikli> PaleteArtikli { get; set; }

        public Dictionary<int, PrijemiSignalling> Prijemi { get { return prijemi; } }
        public Dictionary<int, List<DirektnoOdvajanjeModel>> Odvajanja { get { return odvajanja; } }

        public BindingList<PrijemKomplet> Linije { get { return allLines; } }
        /// <summary>
        /// Header field of whichever receipt the dictionary yields first; null when no receipt is
        /// loaded or the header is missing. The allocation loaders filter by this value.
        /// </summary>
        public int? priDobID
        {
            get
            {
                return prijemi?.Values.FirstOrDefault()?.PrijemiHederi?.priDobID;
            }
        }
        /// <summary>
        /// The event starts signaled, so the first caller of WaitOne passes at once.
        /// </summary>
        public AktivniPrijemi()
        {
            model = ModelFactory.getSELVAROModel();
            prijemi = new Dictionary<int, PrijemiSignalling>();
            aer = new AutoResetEvent(true);
            allLines = new BindingList<PrijemKomplet>();
        }
        /// <summary>
        /// Loads the pallet with the given plID as the active one. Throws when a pallet is already
        /// active, when plID is null or when no row matches; ToDictionary also throws if two pallet
        /// items share an artID.
        /// </summary>
        public void ucitajPaletu(int? plID)
        {
            if (Paleta != null)
                throw new Exception("Paleta je već aktivna. " + Paleta.loadNumber + ":" + Paleta.palletReference);
            if (plID.HasValue)
            {
                Palete _Paleta = model.Palete.FirstOrDefault(i => i.plID == plID);
                if (_Paleta == null)
                    throw new Exception("Paleta nije pronađena u bazi podataka.");
                Paleta = _Paleta;
                PaleteArtikli = Paleta.PaleteArtikli.ToDictionary(i => i.artID, p => p);

            }
            else
            {
                throw new Exception("Paleta nije pronađena jer nije dostavljen plID.");
            }
        }
        /// <summary>
        /// Loads the active pallet by load number and pallet reference; exactly one row must match,
        /// otherwise it throws with both values in the message.
        /// </summary>
        public void ucitajPaletu(string LoadRefNo, string PalletRefNo)
        {
            if (Paleta != null)
                throw new Exception("Paleta je već aktivna. " + Paleta.loadNumber + ":" + Paleta.palletReference);
            Palete[] P = model
                .Palete
                .Where(i => i.palletReference == PalletRefNo &&
                    i.loadNumber == LoadRefNo).ToArray();
            if (P.Length > 1)
                throw new Exception("Zadati podaci o paleti (" + LoadRefNo + ":" + PalletRefNo + ") su pronađeni za više od jedne palete.");
            else if (P.Length == 0)
                throw new Exception("Paleta sa podacima: " + LoadRefNo + ":" + PalletRefNo + " nije pronađena u bazi podataka.");
            Paleta = P.FirstOrDefault();
            PaleteArtikli = Paleta.PaleteArtikli.ToDictionary(i => i.artID, p => p);
        }
        /// <summary>
        /// Drops the active pallet so another can be loaded; throws when none is active. Nothing is
        /// written to the database.
        /// </summary>
        public void zatvoriPaletu()
        {
            if (Paleta == null)
                throw new Exception("Ni jedna Paleta nije aktivna.");
            PaleteArtikli.Clear();
            Paleta = null;
        } // zatvoriPaletu()
        /// <summary>
        /// Books one scan of an article by its number, with the quantity taken from the article's
        /// faktorp.
        /// </summary>
        public Rezultat ubaciArtikalByArtNo(string artNo)
        {
            return ubaciArtikalByArtNo(artNo, null);
        }
        /// <summary>
        /// Resolves an article number to its artID through getLinesFormArtNo and books it with
        /// ubaciArtikal, which picks the line. Returns PotrebnoUcitatiPaletu when pallets exist for
        /// the delivery but none is loaded, artikalNePostoji when no loaded line carries the
        /// number, and idPrijemaNijeDostavljen when the receipt collections are null.
        /// </summary>
        public Rezultat ubaciArtikalByArtNo(string artNo, decimal? kolicina)
        {
            Rezultat rez;
            try
            {
                if (prijemi != null && allLines != null)
                {
                    if (Paleta == null && postojePalete)
                    {
                        rez = new Rezultat(statusiRezultata.PotrebnoUcitatiPaletu, "Potrebno je aktivirati paletu.", null);
                    }
                    else
                    {
                        // getLinesFormArtNo takes and releases aer itself before ubaciArtikal
                        // waits on it again, so the two waits do not nest.
                        List<PrijemKomplet> lines = getLinesFormArtNo(artNo);
                        if (lines != null && lines.Count > 0)
                        {
                            // Only the artID of the first match is used; ubaciArtikal searches
                            // allLines again for every line of that article.
                            rez = ubaciArtikal(lines.FirstOrDefault().art.artID, kolicina);
                        }
                        else
                        {
                            rez = new Rezultat(statusiRezultata.artikalNePostoji, "Ne postoji artikal.", artNo);
                        }
                    }
                }
                else
                {
                    rez = new Rezultat(statusiRezultata.idPrijemaNijeDostavljen, "Ne postoji prijemnica.", null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return rez;
        }
        /// <summary>
        /// Rereads the line, its article and its unit from the database, dropping any unsaved edits
        /// on them. Does nothing when the context is null, and skips parts that are null.
        /// </summary>
        public void osveziPodatkeLinije(PrijemKomplet prk)
        {
            if (model != null)
            {
                if (prk.prijemRed != null)
                    model.Entry(prk.prijemRed).Reload();
                if (prk.art != null)
                    model.Entry(prk.art).Reload();
                if (prk.jed != null)
                    model.Entry(prk.jed).Reload();
            }
        }
        /// <summary>
        /// Applies a signed correction kolicina to a line's received quantity, checks it against
        /// the pallet, saves it and logs it as KorekcijaKolicine; it does not wait on aer. Example
        /// with primljeno 5 and potrebno 10: kolicina -2 gives 3 and is saved; kolicina 6 gives 11
        /// and is refused as above potrebno; kolicina -6 gives -1 and is refused as below zero.
        /// </summary>
        public Rezultat azurirajArtikal(PrijemKomplet prk, decimal kolicina)
        {
            Rezultat rez = null;
            // The value the correction was made against; a concurrency retry goes ahead only while
            // the reloaded row still holds it.
            decimal? lastpri = prk.prijemRed.primljeno;
            int retryCounter = 3;
            bool retry = false;
            // Computed once before the loop; it stays valid on a retry because a retry happens
            // only when the reloaded primljeno equals lastpri.
            decimal temp = prk.prijemRed.primljeno + kolicina;
            if (temp >= 0)
            {
                do
                {
                    if (Paleta == null && postojePalete)
                    {
                        rez = new Rezultat(statusiRezultata.PotrebnoUcitatiPaletu, "Potrebno je aktivirati paletu.", null);
                        return rez;
                    }
                    retry = false;
                    if (prk.prijemRed.potrebno >= temp)
                    {
                        prk.prijemRed.primljeno = temp;
                        prk.prijemRed.tlastchange = DateTime.Now;
                        // primljenoDelta carries the change to UpdatePaleta, which books it on the
                        // pallet.
                        prk.primljenoDelta = kolicina;

                        if (Paleta != null)
                        {
                            try
                            {
                                // A zero delta must not create a pallet removal row. Any error
                                // stops the method before SaveChanges, and the line is read again
                                // so a later save does not store the refused change.
                                if(kolicina != 0)  UpdatePaleta(prk);
                            }
                            catch (Exception pex)
                            {
                                model.Entry(prk.prijemRed).Reload();
                                rez = new Rezultat(statusiRezultata.PaletaGreska, ExceptionProcessing.ExtractMessage(pex), null);
                                return rez;
                            }
                        }

                        try
                        {
                            model.SaveChanges();
                            // Logged only after a successful save: the new total temp and the
                            // delta are passed to the stored procedure with no error type.
                            ZavediPromenuVrednostiLinije(prk.prisig.dokLogID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.KorekcijaKolicine, prk.prijemRed.praID, temp, kolicina, default(DnevnikTipoviGresaka.TIPGRESKE), Paleta?.plID);
                            rez = new Rezultat(statusiRezultata.sveOK, "Operacija OK.", prk);
                            rez.kolicina = kolicina;
                            // True here, since the quantity comes from the caller and not from
                            // faktorp.
                            rez.overrideFaktoraPorudzbine = true;
                        }
                        catch (DbUpdateConcurrencyException concEx)
                        {
                            // The conflicting row is reread, which brings in the value stored by
                            // the other station.
                            concEx.Entries.Single().Reload();
                            // The pallet removal row of the failed pass is dropped, so a retry
                            // books the delta on the pallet once.
                            foreach (var ps in model.ChangeTracker.Entries<PaleteSkidanja>().Where(i => i.State == EntityState.Added).ToList()) ps.State = EntityState.Detached;
                            // Allows three retries after the first try: the counter is tested at
                            // 3, 2 and 1, and a fourth conflict falls through to the error below.
                            if (retryCounter-- > 0)
                            {
                                // When another station changed primljeno, the correction is not
                                // reapplied on top of a value the user has not seen; the result
                                // below asks the user to check the new value.
                                if (prk.prijemRed.primljeno == lastpri)
                                {
                                    retry = true;
                                    continue;
                                }
                            }
                            // Also reached when the retries run out.
                            rez = new Rezultat(statusiRezultata.kolicinaGreska, "Količina je ažurirana na drugoj stanici. Proverite novu vrednost, pa pokušajte ponovo.", prk);

                        }
                    }
                    else
                    {
                        rez = new Rezultat(statusiRezultata.kolicinaGreska, "Nova količina je veća od potrebne količine.", prk);
                    }
                } while (retry);
            }
            else
            {
                rez = new Rezultat(statusiRezultata.kolicinaGreska, "Ažurirana količina ne može biti manja od nule.", prk);
            }
            return rez;
        }
        /// <summary>
        /// Books the line's primljenoDelta as a new removal row on the active pallet's item for the
        /// line's article, refusing a delta above what remains. Remaining is the item's potrebno
        /// minus the sum of removal rows already saved. Example: potrebno 20, saved removals 15,
        /// delta 6: 6 &gt; 5, so it throws; a delta of 5 adds a row of 5. The row is only added to
        /// the context, and the caller's SaveChanges stores it. Every error, including its own, is
        /// rethrown wrapped with a general message.
        /// </summary>
        private void UpdatePaleta(PrijemKomplet prk)
        {
            try
            {
                if (PaleteArtikli.ContainsKey(prk.art.artID))
                {
                    PaleteArtikli pritm = PaleteArtikli[prk.art.artID];

                    // The query runs against the database, so only saved removal rows count; over
                    // no rows this nullable sum is null, which is why the next test also checks
                    // for null.
                    decimal? skinuto = model.PaleteSkidanja
                        .Where(i => i.plArtID == pritm.plArtID)
                        .Sum(i => i.skinuto);
                    // A null or zero sum means nothing has been taken yet, so the whole potrebno
                    // is available; both branches add the same row.
                    if (skinuto == null || skinuto == 0)
                    {
                        if (prk.primljenoDelta > pritm.potrebno)
                            throw new Exception(
                                String.Format("Uložena količina od: {0:0.##}, je veća od stanja na paleti: {1:0.##}.",
                                    prk.primljenoDelta, pritm.potrebno));
                        else
                            model.PaleteSkidanja.Add(new PaleteSkidanja
                            {
                                plArtID = pritm.plArtID,
                                skinuto = prk.primljenoDelta ?? 0,
                                vremeSkidanja = DateTime.Now
                            });
                    }
                    else
                    {
                        if (prk.primljenoDelta > (pritm.potrebno - skinuto))
                            throw new Exception(
                                String.Format("Uložena količina od: {0:0.##}, je veća od preostalog stanja na paleti: {1:0.##}.",
                                    prk.primljenoDelta, (pritm.potrebno - skinuto)));
                        else
                            model.PaleteSkidanja.Add(new PaleteSkidanja
                            {
                                plArtID = pritm.plArtID,
                                skinuto = prk.primljenoDelta ?? 0,
                                vremeSkidanja = DateTime.Now
                            });
                    }
                }
                else
                {
                    // Thrown when the line's article is not among the pallet's items.
                    throw new Exception(
                        "Artikal " + prk?.art?.artikal + " nije pronađen na paleti " + (Paleta?.loadNumber) + ":" + (Paleta?.palletReference) + ".");
                }

            }
            catch (Exception ex)
            {
                throw new Exception(" Došlo je do problema prilikom ažuriranja količine na paleti.", ex);
            }

        }
        /// <summary>
        /// Books one scan of the article with the quantity taken from its faktorp.
        /// </summary>
        public Rezultat ubaciArtikal(int artID)
        {
            return ubaciArtikal(artID, null);
        } // ubaciArtikal()
        public Rezultat ubaciArtikal(int artID, decimal? kolicina)
        {
            Rezultat rez = null;
            bool mojoverideformule = false;
            aer.WaitOne();
            try
            {
                if (prijemi != null && allLines != null)
                {
                    var pri = allLines.Where(pr => pr.art.artID == artID)
                        .OrderBy(pr => pr.prijemRed.brReda);
                    List<PrijemKomplet> qres = pri.ToList();
                    if (qres.Count > 0)
                    {
                        foreach (var res in qres)
                        {
                            // Reloaded so the check uses the stored primljeno and not a value
                            // cached in the context.
                            model.Entry(res.prijemRed).Reload();
                            bool retry = false;
                            int retryCounter = 3;
                            if (!kolicina.HasValue)
                            {
                                // With no quantity passed, the article's faktorp is used; the
                                // variable keeps that value for the following lines.
                                kolicina = res.art.faktorp;
                                mojoverideformule = false;
                            }
                            else
                            {
                                mojoverideformule = true;
                            }
                            if (kolicina.HasValue)
                            {
                                if (Paleta == null && postojePalete)
                                {
                                    rez = new Rezultat(statusiRezultata.PotrebnoUcitatiPaletu, "Potrebno je aktivirati paletu.", null);
                                }
                                else
                                {
                                    do
                                    {
                                        retry = false;
                                        // Recomputed on each retry from the reloaded primljeno, so
                                        // after a conflict the scan is added on top of the other
                                        // station's value.
                                        decimal? temp = kolicina + res.prijemRed.primljeno;
                                        if (res.prijemRed.potrebno >= temp)
                                        {
                                            res.prijemRed.primljeno = (decimal)temp;
                                            res.prijemRed.tlastchange = DateTime.Now;
                                            res.primljenoDelta = kolicina;
                                            try
                                            {
                                                if (Paleta != null)
                                                {
                                                    try
                                                    {
                                                        UpdatePaleta(res);
                                                    }
                                                    catch (Exception pex)
                                                    {
                                                        // The line is read again so a later save does
                                                        // not store the refused change.
                                                        model.Entry(res.prijemRed).Reload();
                                                        rez = new Rezultat(statusiRezultata.PaletaGreska, ExceptionProcessing.ExtractMessage(pex), res);
                                                        // Returns with aer released by the finally block;
                                                        // the remaining lines are not tried.
                                                        return rez;
                                                    }
                                                }
                                                model.SaveChanges();
                                                ZavediPromenuVrednostiLinije(res.prisig.dokLogID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI.ObradaDokumenta, res.prijemRed.praID, (decimal)temp, kolicina, default(DnevnikTipoviGresaka.TIPGRESKE), Paleta?.plID);
                                                rez = new Rezultat(statusiRezultata.sveOK, "Operacija OK.", res);
                                                rez.kolicina = kolicina;
                                                rez.overrideFaktoraPorudzbine = mojoverideformule;
                                            }
                                            catch (DbUpdateConcurrencyException concEx)
                                            {
                                                // Set before the retry decision, so this is the
                                                // result returned when the counter runs out.
                                                rez = new Rezultat(statusiRezultata.kolicinaGreska, "Podaci su menjani u međuvremenu.", res);
                                                concEx.Entries.Single().Reload();
                                                // The pallet removal row of the failed pass is
                                                // dropped, so a retry books the scan once.
                                                foreach (var ps in model.ChangeTracker.Entries<PaleteSkidanja>().Where(i => i.State == EntityState.Added).ToList()) ps.State = EntityState.Detached;
                                                // Three retries after the first try; unlike
                                                // azurirajArtikal, a retry goes ahead even when the
                                                // stored value has changed.
                                                if (retryCounter-- > 0)
                                                    retry = true;
                                            }
                                        }
                                        else
                                        {
                                            // This line has no room for the quantity; the foreach
                                            // moves on to the next line of the article.
                                            rez = new Rezultat(statusiRezultata.ArticleLimitReached, "Previše skenirano.", res);
                                        }
                                    } while (retry);
                                }
                            }
                            else
                            {
                                // Reached only when neither the caller nor the article supplies a
                                // quantity.
                                rez = new Rezultat(statusiRezultata.kolicinaGreska, "Količina nije mogla biti utvrđena.", res);
                            }
                            // The first successful line ends the search.
                            if (rez != null && rez.status == statusiRezultata.sveOK)
                                break;
                        } // for each line (sa ovim artiklom)
                    }
                    else
                    {
                        rez = new Rezultat(statusiRezultata.artikalNePostoji, "Ne postoji artikal.", artID);
                    }
                }
                else
                {
                    rez = new Rezultat(statusiRezultata.idPrijemaNijeDostavljen, "Ne postoji prijemnica.", null);
                }
            }
            catch (Exception ex)
            {
                rez = null;
                throw ex;
            }
            finally
            {
                aer.Set();
            }
            return rez;
        } // ubaciArtikal()
        /// <summary>
        /// Calls the stored procedure that logs a line value change and returns the new log id from
        /// its output parameter, or null when the procedure leaves it as DBNull. A tipgreske of 0,
        /// which is what default() yields for the enum, is passed as null.
        /// </summary>
        private int? ZavediPromenuVrednostiLinije(int? dokLogID, DnevnikTipoviAktivnosti.TIPAKTIVNOSTI tipAktivnosti, int? praID, decimal? vrednost, decimal? deltavrednost, DnevnikTipoviGresaka.TIPGRESKE tipgreske, int? plID)
        {
            ObjectParameter rezLID = new ObjectParameter("redmodLogID", typeof(int));
            short? _tipgreske = null;
            if (tipgreske != 0)
            {
                _tipgreske = (short)tipgreske;
            }
            model.SELVARO_P_ZavediPromenuVrednostiLinije(dokLogID, (short)tipAktivnosti, praID, vrednost, deltavrednost, null, null, _tipgreske, rezLID);
            return ((rezLID.Value == DBNull.Value) ? null : (int?)rezLID.Value);
        }
        /// <summary>
        /// prIDs of the loaded receipts; an empty list when none are loaded.
        /// </summary>
        public List<int> getAktivneIDovePrijema()
        {
            List<int> rez = new List<int>();
            if (prijemi != null)
            {
                rez = prijemi.Keys.ToList();
            }
            return rez;
        }
        /// <summary>
        /// brojPrijema of each loaded receipt, in dictionary order.
        /// </summary>
        public List<string> getAktivneBrojevePrijema()
        {
            List<string> rez = new List<string>();
            if (prijemi != null)
            {
                foreach (PrijemiSignalling pri in prijemi.Values)
                {
                    rez.Add(pri.brojPrijema);
                }
            }
            return rez;
        }

        /// <summary>
        /// Distinct supplier delivery numbers of the loaded receipts, found by grouping on the
        /// number and taking each group's value once.
        /// </summary>
        public List<string> getAktivneBrojeveIsporukeDob()
        {
            List<string> rez = new List<string>();
            if (prijemi != null)
            {
                var ex = prijemi.Values.GroupBy(pt => pt.PrijemiHederi.brojIsporukeDob).Select(gpt => gpt.FirstOrDefault().PrijemiHederi.brojIsporukeDob);
                if (ex.Any())
                    rez = ex.ToList();
            }
            return rez;
        }
        /// <summary>
        /// prID of the first loaded receipt with the given number, or null when none has it.
        /// </summary>
        private int? listNameToListID(string brojPrijema)
        {
            int? rez = null;
            if (prijemi != null)
            {
                var q1 = prijemi.Values
                    .Where(i => i.brojPrijema == brojPrijema);
                if (q1.Any())
                {
                    rez = q1.FirstOrDefault().prID;
                }
            }
            return rez;
        }
        /// <summary>
        /// Lists view rows still missing goods (nedostaje above 0) for the delivery numbers of the
        /// loaded receipts, limited to stID 1 to 3. Returns null rather than an empty list when no
        /// receipt is loaded or nothing is missing.
        /// </summary>
        public List<SELVARO_VW_PrijemiKomplet> listaNedostajucih()
        {
            aer.WaitOne();
            try
            {
                List<SELVARO_VW_PrijemiKomplet> rez1 = null;
                // getAktivneBrojeveIsporukeDob does not wait on aer, so calling it while holding
                // aer does not block.
                var df = new { brispdob = getAktivneBrojeveIsporukeDob() };
                if (df.brispdob != null && df.brispdob.Count > 0)
                {
                    var q1 = model
                    .SELVARO_VW_PrijemiKomplet
                    .Where(prik => prik.stID >= 1 && prik.stID < 4 &&
                    df.brispdob.Contains(prik.brojIsporukeDob) &&
                    prik.nedostaje > (int?)0);


                    if (q1.Any())
                    {
                        rez1 = q1.ToList();
                    }
                }

                return rez1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                aer.Set();
            }
        }
        /// <summary>
        /// Finishes the loaded receipts while holding aer: each one below status 4 is set to 4 and
        /// saved, and each receipt is then confirmed through the stored procedure. The receipts
        /// stay in prijemi and allLines. A conflict rereads the rows and retries up to three more
        /// times.
        /// </summary>
        public void zakljuciListe()
        {
            aer.WaitOne();
            try
            {
                bool retry = false;
                int retryCounter = 3;
                ObjectParameter zavediPristup_LogoutOK = new ObjectParameter("logoutOK", typeof(bool));
                ObjectParameter zavediPristup_DokID = new ObjectParameter("dokID", typeof(int));
                if (prijemi != null && allLines != null)
                {
                    do
                    {
                        retry = false;
                        // Pending receipt edits are undone on every pass and the status is set
                        // again after, so a retry applies 4 to freshly reloaded rows.
                        cancelChanges();
                        foreach (PrijemiSignalling pri in prijemi.Values)
                        {
                            if (pri.stID < 4)
                                pri.stID = 4;
                        }
                        try
                        {
                            model.SaveChanges();
                            foreach (PrijemiSignalling pri in prijemi.Values)
                            {
                                // Runs only after the save succeeds; the output parameters are
                                // reused for every receipt and are not read.
                                model.SELVARO_P_ZavediPristupDokumentuPotvrdu(pri.dokLogID, zavediPristup_LogoutOK, zavediPristup_DokID);
                            }
                        }
                        catch (DbUpdateConcurrencyException concEx)
                        {
                            foreach (var entry in concEx.Entries)
                            {
                                entry.Reload();
                            }
                            if (retryCounter-- > 0)
                                retry = true;
                        }
                    } while (retry);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                aer.Set();
            }
        }
        /// <summary>
        /// prIDs of receipts with the given supplier delivery number and stID 1 to 3, oldest
        /// tzapoceto first; null when none match.
        /// </summary>
        public int[] getIDsByBrojIsporukeDob(string brojIsporukeDob)
        {
            int[] retVal = null;
            aer.WaitOne();
            try
            {
                IQueryable<int> q = model.PrijemiHederi.Where(hdr => hdr.brojIsporukeDob == brojIsporukeDob &&
                    hdr.PrijemiSignalling.stID >= 1 && hdr.PrijemiSignalling.stID < 4
                ).OrderBy(hdr => hdr.PrijemiSignalling.tzapoceto).Select(hdr => hdr.prID);
                if (q.Any()) retVal = q.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                aer.Set();
            }
            return retVal;
        }
        /// <summary>
        /// Loads into prijemi the receipts of a supplier delivery with stID 1 to 3, sets each to 2,
        /// stores the dokLogID returned by the activation procedure, and returns their distinct
        /// numbers. A null or blank number loads nothing and returns an empty array. Receipts
        /// already loaded stay, and new ones are added. It throws when the delivery holds the same
        /// receipt number more than once below status 4, and when the pallet check fails.
        /// </summary>
        public string[] syncOrders(string brojIsporukeDobavljaca)
        {
            aer.WaitOne();
            try
            {
                BindingList<string> retVal = new BindingList<string>();
                if (brojIsporukeDobavljaca != null && brojIsporukeDobavljaca.Trim() != "")
                {
                    int pridobId = 0;
                    // Receipt numbers that occur more than once among this delivery's receipts
                    // below status 4, each with its count.
                    var duplicates = model.PrijemiSignalling.Join(model.PrijemiHederi, pr => pr.prID, ph => ph.prID, (pr, ph) => new { pr, ph })
                        .Where(h => h.pr.stID < 4 && h.ph.brojIsporukeDob == brojIsporukeDobavljaca)
                        .GroupBy(gr => gr.pr.brojPrijema)
                        .Where(grp => grp.Count() > 1)
                        .Select(grp => new { broj = grp.FirstOrDefault().pr.brojPrijema, cnt = grp.Count() });

                    // Left join to PrijemiLocks that keeps only the receipt: a receipt with
                    // several lock rows comes out once per row, so the loop can meet it more than
                    // once, and the ContainsKey and Contains checks below keep it single in
                    // prijemi and in the result.
                    var ordersQuery =
                    model.PrijemiSignalling
                        .Where(ord => ord.PrijemiHederi.brojIsporukeDob == brojIsporukeDobavljaca
                         && ord.stID >= 1 && ord.stID < 4)
                         .GroupJoin(model.PrijemiLocks, ord => ord.prID, stat => stat.prID, (ord, sts) => new { ord, sts }).SelectMany(h => h.sts.DefaultIfEmpty(), (h, stat) => h.ord);

                    // The lambda captures the variable pridobId, so Any() below runs with the
                    // value set just before it, not with 0.
                    var palletesQ = model.Palete.Where(pl => pl.priDobID == pridobId);
                    if (duplicates.Any())
                    {
                        string duplicateArray = "";
                        foreach (var dp in duplicates)
                        {
                            // Each duplicate is listed as number and count on its own line of the
                            // message.
                            duplicateArray += string.Format("{0}: ({1})\n\r", dp.broj, dp.cnt);
                        }
                        throw new Exception("Postoje duplikati prijema za listu '" + brojIsporukeDobavljaca + "'\n\r Lista spornih dokumenata:\n\r" + duplicateArray);
                    }

                    // loading orders
                    bool retry = false;
                    int retryCounter = 3;
                    do
                    {
                        retry = false;
                        foreach (PrijemiSignalling pri in ordersQuery)
                        {
                            ObjectParameter zavediPristup_DokID = new ObjectParameter("dokLogID", typeof(int));
                            // Status 2 is set on the tracked entity and written by the SaveChanges
                            // below.
                            pri.stID = 2;
                            // Passes the station's stmodLogID from Authorization.credentials.
                            model.SELVARO_P_ZavediPristupDokumentuAktivaciju(Authorization.credentials.stmodLogID, pri.prID, zavediPristup_DokID);
                            if (zavediPristup_DokID.Value != DBNull.Value)
                            {
                                pri.dokLogID = (int?)zavediPristup_DokID.Value;
                            }
                            if (!prijemi.ContainsKey(pri.prID))
                            {
                                prijemi.Add(pri.prID, pri);
                            }

                            if (!retVal.Contains(pri.brojPrijema)) retVal.Add(pri.brojPrijema);

                            try
                            {
                                if (prijemi.Count > 0)
                                {
                                    pridobId = prijemi.Values.FirstOrDefault()?.PrijemiHederi.priDobID ?? 0;
                                    // True when any pallet row has the priDobID of the first
                                    // loaded receipt.
                                    postojePalete = palletesQ.Any();
                                }
                                else
                                {
                                    postojePalete = false;
                                }
                            }
                            catch (Exception mex)
                            {
                                throw new Exception("Nije moguće proveriti da li su za isporuku vezane palete.\n\r" + ExceptionProcessing.ExtractMessage(mex));
                            }

                        }

                        try
                        {
                            model.SaveChanges();
                            // The lines are emptied only after a successful save.
                            allLines.Clear();
                        }
                        catch (DbUpdateConcurrencyException concEx)
                        {
                            foreach (var entry in concEx.Entries)
                            {
                                entry.Reload();
                            }
                            // A retry runs the query and the stored procedure again for each
                            // receipt.
                            if (retryCounter-- > 0)
                                retry = true;
                        }
                    } while (retry);
                }

                return retVal.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                aer.Set();
            }
        }
        /// <summary>
        /// Ends the current session with closeOrders, then loads the given delivery; each call
        /// takes aer on its own.
        /// </summary>
        public string[] loadOrders(string brojIsporukeDobavljaca)
        {
            try
            {
                closeOrders();
                return syncOrders(brojIsporukeDobavljaca);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Adds the goods rows of each direct allocation for the current priDobID to the odvajanja
        /// list of its article. Articles without a key in odvajanja are skipped, and nothing is
        /// added when odvajanja is null. The query runs synchronously, since the method holds no
        /// await.
        /// </summary>
        public async Task loadDirektnaOdvajanja()
        {
            var q = model.DirektnoOdvajanje
                .GroupJoin(
                    model.DirektnoOdvojenaRoba
                    , dod => dod.doID, dodr => dodr.doID,
                    (dod, dodrG) => new { dod, dodrG = dodrG.DefaultIfEmpty() }
                )
                .SelectMany(g0 => g0.dodrG.DefaultIfEmpty(),
                    (g0, dodrG) => new { g0.dod, dodr = dodrG })
                .Select(h => new { h.dod, h.dodr })
                .Where(i => i.dod.priDobID == priDobID)
                .ToList();

            // Groups the joined pairs by the allocation's article; each goods row becomes one
            // model entry.
            var query = q.GroupBy(i => i.dod.artID, i => i.dodr, (artID, g) => new
            {
                artID = artID,
                // An allocation with no goods rows comes from the left join as null and is skipped.
                lista = g.Where(i => i != null).Select(i => new DirektnoOdvajanjeModel
                {
                    artID = i.doArtID,
                    doID = i.doID,
                    odvKolicina = i.kolicina,
                    odvVreme = i.vreme,
                    karionica = i.karionica,
                    karornta = i.karornta,
                    karorvsk = i.karorvsk,
                    pmdetID = i.doPmdetID
                }).ToArray()
            }).ToArray();
            if (odvajanja != null && query != null && query.Length > 0)
            {
                foreach (var ar in query)
                {
                    if (odvajanja.ContainsKey(ar.artID))
                    {
                        foreach (var od in ar.lista)
                        {
                            odvajanja[ar.artID].Add(od);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Cancels the sync loop and clears the allocation lists; StopOdvajanjeSync returns to this
        /// method at its first await.
        /// </summary>
        public void isprazniOdvajanja()
        {
            StopOdvajanjeSync();
            Odvajanja?.Clear();
        }
        /// <summary>
        /// Adds prDelta to the cached entry of the allocation and inserts a goods row with that
        /// quantity, saving the shared context at once, which also writes any other pending change
        /// in it. Does nothing when the article has no list. The sync loop later replaces the
        /// cached sum with the stored total.
        /// </summary>
        public void registrujDirektnoOdvajanje(DirektnoOdvajanjeModel doItem, decimal prDelta)
        {
            if (Odvajanja != null)
            {
                if (Odvajanja.ContainsKey(doItem.artID))
                {
                    var lst = Odvajanja[doItem.artID];
                    var lstItem = lst.FirstOrDefault(i => i.doID == doItem.doID);
                    lstItem.odvKolicina += prDelta;
                    model.DirektnoOdvojenaRoba.Add(new DirektnoOdvojenaRoba
                    {
                        doID = doItem.doID,
                        kolicina = prDelta
                    });
                    model.SaveChanges();
                }

            }
        }
        /// <summary>
        /// Starts only one sync loop at a time. The continuation clears the fields when the loop
        /// ends, which lets the loop be started again.
        /// </summary>
        public void StartOdvajanjeSync()
        {
            if (OdvSyncTask == null)
            {
                // A fresh source for each run; the continuation sets it back to null when the loop
                // ends.
                OdvCTS = new CancellationTokenSource();
                // The outer task returns the loop's task; the continuation is put on the
                // unwrapped one, so it runs only when the loop itself ends.
                Task<Task> odvSync = new Task<Task>(() => RunOdvajanjeSync(OdvCTS.Token), OdvCTS.Token);
                OdvSyncTask = odvSync;
                odvSync.Unwrap().ContinueWith((state) => { OdvCTS = null; OdvSyncTask = null; });
                // Starting the outer task runs its delegate, which calls RunOdvajanjeSync and
                // hands back the loop's task.
                OdvSyncTask.Start();
            }
        }
        /// <summary>
        /// Cancels the running loop, then polls every 100 ms, up to 1000 times or about 100
        /// seconds, until the continuation has cleared OdvSyncTask. Being async void, it returns to
        /// its caller at the first Delay, so callers do not wait for the loop to end. Does nothing
        /// when no loop runs or cancellation was already requested.
        /// </summary>
        public async void StopOdvajanjeSync()
        {
            int i = 1000;
            if (OdvCTS != null && !OdvCTS.IsCancellationRequested)
            {
                OdvCTS?.Cancel();
                while (i-- > 0 && OdvSyncTask != null)
                {
                    await Task.Delay(100);
                }
            }
        }


        /// <summary>
        /// Polls the direct allocation goods for the current priDobID every second and writes each
        /// allocation's total quantity and latest time into the matching odvajanja entries. Each
        /// pass uses a fresh context of its own, so it does not touch the shared model. After a
        /// failure it waits 10 seconds and tries again; it ends when the token is cancelled, which
        /// is checked after each pass.
        /// </summary>
        public async Task RunOdvajanjeSync(CancellationToken token)
        {
            // Latest goods time seen so far; null on the first pass, so every allocation with
            // goods is read.
            DateTime? lastDODRTime = null;
            do
            {
                try
                {

                    using (var model = ModelFactory.getSELVAROModel())
                    {
                        // Inner join on per-allocation totals, so allocations without goods rows
                        // are left out, and only allocations whose newest row is later than
                        // lastDODRTime come back. Example: rows of 2 and 3 for one doID give
                        // kolicina 5 and the later row's time as maxT.
                        var q = await model.DirektnoOdvajanje
                            .Join(
                                model.DirektnoOdvojenaRoba.GroupBy(dodr => dodr.doID).Select(grp => new
                                {
                                    doID = grp.Key,
                                    kolicina = grp.Sum(i => i.kolicina),
                                    maxT = grp.Max(i => i.vreme)
                                }), dod => dod.doID, dodr => dodr.doID,
                                (dod, dodr) => new { dod, dodr }
                            ).Where(i => i.dod.priDobID == priDobID && (lastDODRTime == null || i.dodr.maxT > lastDODRTime))
                            .Select(i => new { i.dod, i.dodr })
                            .ToListAsync();
                        foreach (var h in q)
                        {
                            if (odvajanja.ContainsKey(h.dod.artID))
                            {
                                var lst = odvajanja[h.dod.artID];
                                foreach (var dod in lst.Where(i => i.doID == h.dod.doID))
                                {
                                    // Only the entry of this allocation receives its total.
                                    dod.odvKolicina = h.dodr.kolicina;
                                    dod.odvVreme = h.dodr.maxT;
                                }
                            }
                        }
                        // The next pass reads only allocations with goods rows newer than this.
                        lastDODRTime = q.Max(i => i.dodr.maxT);
                    }
                    await Task.Delay(1000);
                }
                catch (OperationCanceledException)
                {
                    // An operation cancelled during a pass ends the loop at once.
                    break;
                }
                catch (Exception ex)
                {
                    await Task.Delay(10000);
                }
            } while (token.IsCancellationRequested == false);
        }
        /// <summary>
        /// Ends the session while holding aer: each loaded receipt at stID 2 is set to 3 and
        /// reported through the suspension procedure, every receipt is removed from prijemi, the
        /// lines are cleared, and the change is saved with up to three retries. It then closes the
        /// pallet, empties the allocations and replaces the context with a new one, dropping
        /// everything the old one tracked.
        /// </summary>
        public void closeOrders()
        {
            aer.WaitOne();
            bool retry = false;
            int retryCounter = 3;
            ObjectParameter zavediPristup_LogoutOK = new ObjectParameter("logoutOK", typeof(bool));
            ObjectParameter zavediPristup_DokID = new ObjectParameter("dokID", typeof(int));
            try
            {
                if (prijemi != null)
                {
                    // Undone once, before the first pass, so a retried pass keeps the statuses
                    // set below.
                    cancelChanges();
                    do
                    {
                        retry = false;
                        // Entries are removed during the loop, so a retried pass finds nothing
                        // left to suspend; the catch below suspends the reloaded receipts again.
                        while (prijemi.Values.Count > 0)
                        {
                            int key = prijemi.Keys.FirstOrDefault();
                            var k = prijemi[key];
                            if (k.stID == 2)
                            {
                                k.stID = 3;
                                // Called before SaveChanges for each receipt set to 3; the output
                                // parameters are shared and not read.
                                model.SELVARO_P_ZavediPristupDokumentuSuspenziju(k.dokLogID, zavediPristup_LogoutOK, zavediPristup_DokID);
                            }
                            prijemi.Remove(key);
                        }

                        allLines.Clear();
                        try
                        {
                            model.SaveChanges();
                        }
                        catch (DbUpdateConcurrencyException concEx)
                        {
                            foreach (var entry in concEx.Entries)
                            {
                                entry.Reload();
                                // After the reload the stored status is back, so a receipt still
                                // at 2 is set to 3 again for the retry to save.
                                if (entry.Entity is PrijemiSignalling ps && ps.stID == 2) ps.stID = 3;
                            }
                            if (retryCounter-- > 0)
                                retry = true;
                        }
                    } while (retry);
                }
                if (Paleta != null) zatvoriPaletu();
                if (Odvajanja != null) isprazniOdvajanja();
                // A new context drops all tracked entities, so the next syncOrders reads fresh
                // rows.
                model.Dispose();
                model = ModelFactory.getSELVAROModel();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                aer.Set();
            }
        }
        /// <summary>
        /// Loaded lines whose article number equals artNO, or null when none match or no lines are
        /// loaded; lines with no article are skipped. Any error is rethrown wrapped with a general
        /// message.
        /// </summary>
        public List<PrijemKomplet> getLinesFormArtNo(string artNO)
        {
            List<PrijemKomplet> rez = null;
            aer.WaitOne();
            try
            {
                if (allLines != null && allLines.Count > 0)
                {
                    var q = allLines.Where(i => i.art != null && i.art.artikal == artNO);
                    q = q.OrderBy(i => i.prijemRed.prID);
                    q = q.OrderBy(i => i.prijemRed.brReda);

                    if (q.Any())
                    {
                        rez = q.ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Nije moguće pribaviti artikal iz broja artikla.", ex);
            }
            finally
            {
                aer.Set();
            }
            return rez;
        }
        /// <summary>
        /// Rereads modified PrijemiSignalling and PrijemiRazmena entries from the database,
        /// dropping their unsaved edits; added and deleted entries and other entity types stay as
        /// they are. A failure is traced, and the next group is still tried.
        /// </summary>
        private void cancelChanges()
        {
            if (model.ChangeTracker.HasChanges())
            {
                try
                {
                    foreach (var e in model.ChangeTracker.Entries<PrijemiSignalling>().Where(i => i.State == EntityState.Modified).ToList())
                        e.Reload();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.Message);
                }
                try
                {
                    foreach (var e in model.ChangeTracker.Entries<PrijemiRazmena>().Where(i => i.State == EntityState.Modified).ToList())
                        e.Reload();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.Message);
                }
            }
        }
        /// <summary>
        /// Set on the first Dispose call, so later calls do nothing.
        /// </summary>
        bool disposing = false;
        /// <summary>
        /// Closes the loaded receipts through closeOrders, then disposes the context and the event;
        /// methods that wait on aer fail once it is disposed.
        /// </summary>
        public void Dispose()
        {
            if (!disposing)
            {
                disposing = true;
                if (prijemi != null)
                {
                    closeOrders();
                }
                model.Dispose();
                aer.Dispose();
            }
        }

    }
}
