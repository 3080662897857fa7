/*
 * Keeps a list of per-station worker states in step with the database for two kinds of module,
 * module 1 (Prijem) and module 2 (Izdavanje). The list changes in three layers: station and worker
 * rows, then the documents open at each station, then progress figures taken from those documents'
 * lines. processRadnikListChanges reloads the rows when a summary of versions or the list count
 * moves. processLineChanges(model) then refreshes each station's documents and recomputes progress
 * only for stations whose line versions rose. All methods share _listaRadnika and the version
 * fields that the rows and documents carry.
 */
using SolviTec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Data.Entity.Core.Objects;

namespace SolviTec.LogStateReports
{
    public class CekerStanjeManager : RadniciStanjeManager
    {
        /// <summary>
        /// The count and the three versions seen on the last reload. They start null, so the first
        /// processRadnikListChanges call always differs and triggers a reload.
        /// </summary>
        private int? countp = null;
        private SQLRowVersion dasVp = null;
        private SQLRowVersion dpsVp = null;
        private SQLRowVersion dpmVp = null;

        public CekerStanjeManager()
            : base()
        {
        }


        /// <summary>
        /// A full load rebuilds the list from scratch. A refresh matches rows by stnID and rewrites
        /// only the parts whose version changed. In a refresh, entries whose station no longer
        /// comes back stay in the list.
        /// </summary>
        public override void LoadData(SELVAROEntities model, bool refreshOnly)
        {

            List<RadnikData> stany = null;
            if (!refreshOnly)
            {
                _listaRadnika.Clear();   
            }
            else
            {
                stany = new List<RadnikData>();
            }

            try
            {
                // Each result row carries one station with its optional worker (stkLogID) and
                // optional module log (stmodLogID), each under its own version.
                IEnumerable<SELVARO_REP_StaniceStanjeSummary_Result1> sli = model.SELVARO_REP_StaniceStanjeSummary((short)1, (short)1);
                using (var enumera = sli.GetEnumerator())
                {
                    while (enumera.MoveNext())
                    {
                        SELVARO_REP_StaniceStanjeSummary_Result1 podatak = enumera.Current;
                        RadnikData pd = null;

                        if (refreshOnly)
                        {
                            // The lookup runs only on refresh. On a full load the list was just
                            // cleared, so every row becomes a new entry.
                            pd = _listaRadnika.Where(i => ((int?)i.stnID) == podatak.stnID).FirstOrDefault();
                        }

                        // On refresh, a station not yet in the list is appended as new.
                        if (pd == null)
                        {
                            pd = new RadnikData();
                            _listaRadnika.Add(pd);
                        }

                        // A new entry has a null DasV, so it takes the station fields whenever the
                        // row's das_version is not null.
                        if (pd.DasV != podatak.das_version)
                        {
                            pd.NazivStanice = podatak.nazivStanice;
                            pd.stnID = podatak.stnID;
                            pd.stnACTlogID = podatak.stnACTlogID;

                            pd.DasV = podatak.das_version;
                        }
                        // Worker fields are copied only when a worker is present and its version
                        // moved. They are cleared only when the row has no dps_version.
                        if (podatak.stkLogID != null && pd.DpsV != podatak.dps_version)
                        {
                            pd.stkLogID = podatak.stkLogID;
                            pd.Korisnik = podatak.uName;
                            pd.UID = podatak.uID;
                            pd.DpsV = podatak.dps_version;
                        }
                        else if (podatak.dps_version == null)
                        {
                            // The worker block is cleared as a unit so no stale user stays
                            // attached to the station.
                            pd.stkLogID = null;
                            pd.Korisnik = null;
                            pd.UID = null;
                            pd.DpsV = null;
                        }

                        // Module fields follow the same pattern, keyed on stmodLogID. logApModID
                        // chosen here decides which document and line queries run later.
                        if (podatak.stmodLogID != null && pd.DpmV != podatak.dpm_version)
                        {
                            pd.stmodLogID = podatak.stmodLogID;
                            pd.logApModID = podatak.logApModID;
                            pd.NazivModula = podatak.nazivModula;
                            pd.DpmV = podatak.dpm_version;
                        }
                        else if (podatak.stmodLogID == null)
                        {
                            // With no module log, logApModID becomes null, so processDokChanges
                            // clears the documents in its final branch.
                            pd.stmodLogID = null;
                            pd.logApModID = null;
                            pd.NazivModula = null;
                            pd.DpmV = null;
                        }

                        //PRELAZIMO NA PROCESIRANJE PODATAKA O DOKUMENTIMA!!!
                        processDokChanges(pd, model, refreshOnly);
                        //END PODACI O DOKUMENTIMA

                    }
                }

                // The base class's loadAllLineStates runs only after a full load, once every entry
                // has its documents.
                if (!refreshOnly)
                    loadAllLineStates(model);

            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Builds pd.Dokumenti and pd.DokTitle from the document query that matches the station's
        /// module. A refresh skips the rebuild when the newest stored document version equals the
        /// one the database reports.
        /// </summary>
        protected override void processDokChanges(RadnikData pd, SELVAROEntities model, bool refreshOnly)
        {
            bool makeChanges = true;

            if (refreshOnly)
            {
                ObjectResult<byte[]> dok_verzije = model.SELVARO_REP_DPD_version_by_stmodlogID(pd.stmodLogID);
                byte[] chVDpd = dok_verzije.FirstOrDefault();
                // Only an 8-byte result is treated as a rowversion. Anything else counts as null,
                // so it differs from any real stored version.
                SQLRowVersion dokVpoef = (chVDpd != null && chVDpd.Length == 8) ? (SQLRowVersion)chVDpd : (SQLRowVersion)null;
                // The current version is the highest DpdV among the loaded documents, or null when
                // there are none.
                SQLRowVersion dokVtek = (pd.Dokumenti != null ? pd.Dokumenti.Where(i => i.DpdV != null).Max(i => i.DpdV) : (SQLRowVersion)null);


                // Unequal versions, including one side being null, force a rebuild.
                makeChanges = (dokVpoef != dokVtek);
            }

            if (makeChanges)
            {

                if (pd.logApModID == 2)
                {
                    var docim = model.SELVARO_REP_DPD_Cekeri_SUM_Izdavanje((short)4, pd.stmodLogID);

                    BindingList<PikerPristupDokumentu> bdImpl = new BindingList<PikerPristupDokumentu>();

                    foreach (var dokimp in docim)
                    {
                        PikerPristupDokumentu dbind = new PikerPristupDokumentu()
                        {
                            DokLogID = dokimp.dokLogID,
                            DokID = dokimp.dokID,
                            DpdV = dokimp.version,
                            vreme = dokimp.vreme,
                            stModLogID = dokimp.stmodLogID,
                            parentID = dokimp.parentID,
                            BrojDokumenta = dokimp.brojDokumenta
                        };

                        bdImpl.Add(dbind);
                        // The title is recomputed after each added document, so its final value
                        // joins all document numbers. For example, numbers 12 and 15 give "12,15".
                        pd.Dokumenti = bdImpl;
                        pd.DokTitle = String.Join(",", pd.Dokumenti.Select(i => i.BrojDokumenta).ToArray());
                    }

                    // An empty result leaves Dokumenti and DokTitle null rather than empty. Later
                    // steps test Dokumenti for null to mean that the station has no documents.
                    if (bdImpl.Count == 0)
                    {
                        bdImpl = null;

                        pd.Dokumenti = null;
                        pd.DokTitle = null;
                    }
                }
                else if (pd.logApModID == 1)
                {
                    var docim = model.SELVARO_REP_DPD_Cekeri_SUM_Prijem((short)4, pd.stmodLogID);

                    BindingList<PikerPristupDokumentu> bdImpl = new BindingList<PikerPristupDokumentu>();

                    foreach (var dokimp in docim)
                    {
                        PikerPristupDokumentu dbind = new PikerPristupDokumentu()
                        {
                            DokLogID = dokimp.dokLogID,
                            DokID = dokimp.dokID,
                            DpdV = dokimp.version,
                            vreme = dokimp.vreme,
                            stModLogID = dokimp.stmodLogID,
                            parentID = dokimp.parentID,
                            BrojDokumenta = dokimp.brojDokumenta,
                            BrojGrupeDokumenata = dokimp.brojGrupeDokumenata,
                            IdGrupeDokumenata = dokimp.priDobID
                        };

                        bdImpl.Add(dbind);
                        pd.Dokumenti = bdImpl;
                        // For Prijem, the title lists distinct group numbers, so three documents
                        // in groups 7, 7 and 9 give "7,9".
                        pd.DokTitle = String.Join(",", pd.Dokumenti.Select(i => i.BrojGrupeDokumenata).Distinct().ToArray());
                    }

                    if (bdImpl.Count == 0)
                    {
                        bdImpl = null;

                        pd.Dokumenti = null;
                        pd.DokTitle = null;
                    }

                }
                else
                {
                    // A module other than 1 or 2, or none, leaves the station without documents.
                    pd.Dokumenti = null;
                    pd.DokTitle = null;
                }
            }
        }

        /// <summary>
        /// Queries line totals for the station's document log IDs, passed as one comma-joined
        /// string, and stores the times, the progress percentages and the line version. It returns
        /// true when figures were written or cleared.
        /// </summary>
        protected override bool processLineChanges(RadnikData pd, SELVAROEntities model)
        {
            int minpvraca = 100;
            bool ret = false;

            if (pd.Dokumenti != null)
            {
                // Documents without a DokLogID are left out of the ID list.
                int[] inp = pd.Dokumenti.Where(i => i.DokLogID != null).Select(i => i.DokLogID.Value).ToArray();
                string pm = String.Join<int>(",", inp);

                if (pd.logApModID == 2)
                {
                    var res = model.SELVARO_REP_DML_Cekeri_SUM_Izdavanje(pm);
                    var resp = res.FirstOrDefault();

                    // Izdavanje figures are applied only when the row has a separated quantity and
                    // a first-change time. Otherwise nothing changes and false is returned.
                    if (resp != null && resp.odvojeno != null && resp.minvr != null)
                    {
                        pd.PoslednjaPromenaLinija = resp.maxvr;
                        pd.PrvaPromenaLinija = resp.minvr;
                        // Percentage of requested quantity already separated. For example, 30
                        // separated of 120 requested gives 30 / 120 * 100 = 25. Nothing requested
                        // shows as 0.
                        pd.Preostalo = resp.trazeno != 0 ? (decimal?)resp.odvojeno / (decimal?)resp.trazeno * minpvraca : 0;
                        pd.LinijeV = resp.verzija;
                        pd.LinijeCount = resp.broj;
                        ret = true;
                    }
                }
                else if (pd.logApModID == 1)
                {
                    var rgrup = model.SELVARO_REP_DML_Cekeri_SUM_Prijem(pm, pd.stnID);
                    var rgtotal = model.SELVARO_REP_DML_Cekeri_TOTAL_Prijem(pm);

                    var resp = rgrup.FirstOrDefault();

                    if (resp != null)
                    {
                        var total = rgtotal.FirstOrDefault();
                        // The totals come from the document list alone. The grouped row is also
                        // filtered by this station.
                        decimal? primljeno = total.primljeno;
                        decimal? maksimalno = total.maxpr;
                        decimal? potreno = total.potrebno;
                        pd.PoslednjaPromenaLinija = resp.maxvreme;
                        pd.PrvaPromenaLinija = resp.minvreme;
                        // Overall Prijem progress is received over required. For example, 50
                        // received of 200 required gives 25. A zero or null value on either side
                        // shows 0.
                        if (primljeno != null && potreno != null && primljeno.Value > 0 && potreno.Value > 0)
                            pd.Preostalo = (decimal?)primljeno / (decimal?)potreno * minpvraca;
                        else
                            pd.Preostalo = 0;

                        // The station's share is its received quantity over the maximum in the
                        // totals. For example, 40 against a maximum of 80 gives 50.
                        if (resp.primljeno != null && resp != null && (decimal?)resp.primljeno > 0 && maksimalno != null && (decimal?)maksimalno > 0)
                            pd.SubPreostalo = (decimal?)resp.primljeno / (decimal?)maksimalno * minpvraca;
                        else
                            pd.SubPreostalo = 0;

                        // LinijeCount is left untouched for Prijem.
                        pd.LinijeV = resp.version;
                        ret = true;
                    }

                }

            }
            else
            {
                // A station without documents has all line figures cleared, and this counts as a
                // change.
                pd.PoslednjaPromenaLinija = null;
                pd.PrvaPromenaLinija = null;
                pd.Preostalo = null;
                pd.SubPreostalo = null;
                pd.LinijeV = null;
                pd.LinijeCount = null;
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Reloads the list through a refresh when the row count or any of the three summary
        /// versions differs from the last reload. The new values are stored only after that reload.
        /// </summary>
        protected override bool processRadnikListChanges(SELVAROEntities model)
        {
            bool ret = false;

            ObjectResult<SELVARO_REP_PromeneListeStanica_Result1> chListTasks = model.SELVARO_REP_PromeneListeStanica();
            var rest = chListTasks.FirstOrDefault();
            if (rest != null)
            {
                SQLRowVersion chdasV = rest.dasV;
                SQLRowVersion chdpsV = rest.dpsV;
                SQLRowVersion chdpmV = rest.dpmV;
                // The count is taken before LoadData. If the refresh adds entries, the next call
                // sees a different count and reloads once more. For example, 5 is stored, the list
                // grows to 6, and the next call reloads again.
                int? count = this._listaRadnika.Count();

                if (((count != countp) || (chdasV != dasVp) || (chdpsV != dpsVp)) || chdpmV != dpmVp)
                {
                    LoadData(model, true);
                    ret = true;

                    dasVp = chdasV;
                    dpsVp = chdpsV;
                    dpmVp = chdpmV;
                    countp = count;
                }
            }

            return ret;
        }

        /// <summary>
        /// Decides which stations need their line figures recomputed, then runs the per-station
        /// overload on each one once.
        /// </summary>
        protected override bool processLineChanges(SELVAROEntities model)
        {
            bool ret = false;
            List<RadnikData> toCalc = new List<RadnikData>();
            foreach (var pd in _listaRadnika)
            {
                // Documents are refreshed first, so the IDs below reflect the current database.
                processDokChanges(pd, model, true);

                if (pd.Dokumenti != null)
                {
                    int[] dkorg = pd.Dokumenti.Where(i => i.DokLogID != null).Select(i => i.DokLogID.Value).Distinct().ToArray();

                    if (dkorg != null && dkorg.Count() != 0)
                    {
                        var dksch = model.SELVARO_REP_DML_MAXv(String.Join<int>(",", dkorg));
                        SQLRowVersion vers = (SQLRowVersion)(dksch.FirstOrDefault());
                        // A station is recomputed only when its newest line version is greater
                        // than the one stored by the last computation.
                        if (vers != null && vers > pd.LinijeV)
                        {
                            toCalc.Add(pd);

                            // When a Prijem station changes, every Prijem station is queued, so
                            // all their figures are recomputed together.
                            if (pd.logApModID != null && pd.logApModID.Value == 1)
                            {
                                toCalc.AddRange(_listaRadnika.Where(i => (i.logApModID != null && i.logApModID.Value == 1)));
                            }
                        }
                    }

                    
                }
                else if (pd.LinijeCount != null && pd.LinijeCount > 0)
                {
                    // A station that lost its documents but still shows a line count is
                    // recomputed, which clears its figures.
                    toCalc.Add(pd);

                    if (pd.logApModID != null && pd.logApModID.Value == 1)
                    {
                        toCalc.AddRange(_listaRadnika.Where(i => (i.logApModID != null && i.logApModID.Value == 1)));
                    }
                }
            }

            // The same station may be queued more than once. Grouping by stnID keeps the first
            // entry of each.
            toCalc = toCalc.GroupBy(i => i.stnID).Select(i => i.First()).ToList();

            foreach (var z in toCalc)
            {
                // The result is true if any station's figures were written or cleared.
                ret |= processLineChanges(z, model);
            }

            toCalc.Clear();
            toCalc = null;

            return ret;

        }

        /// <summary>
        /// Adds nothing to the base class's disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
