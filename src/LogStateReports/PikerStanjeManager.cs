/*
 * Keeps a list of per-station RadnikData entries up to date from stored procedures on a
 * SELVAROEntities model. LoadData builds or refreshes the list and calls processDokChanges on each
 * entry, which loads that entry's documents according to logApModID. processLineChanges(pd, model)
 * turns line procedures into times, percentages, a version and a count. For polling,
 * processRadnikListChanges reloads the list only when versions or the count have changed, and
 * processLineChanges(model) recomputes line figures only for the entries it selects. Version
 * values stored on each entry and in this class decide what gets rewritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.ComponentModel;


namespace SolviTec.LogStateReports
{
    public class PikerStanjeManager:RadniciStanjeManager
    {

        /// <summary>
        /// These hold the row count and the three versions seen at the last reload made by
        /// processRadnikListChanges. They start as null, so the first poll that returns a row
        /// always reloads.
        /// </summary>
        private Nullable<int> countp = null;
        private SQLRowVersion dasVp = null;
        private SQLRowVersion dpsVp = null;
        private SQLRowVersion dpmVp = null;

        public PikerStanjeManager()
            :base()
        {

        }

        /// <summary>
        /// When refreshOnly is false, the list is cleared and rebuilt from the summary procedure.
        /// When it is true, each result row is matched to an existing entry by stnID and only the
        /// field groups whose version changed are rewritten. In refresh mode, entries that the
        /// procedure no longer returns stay in the list.
        /// </summary>
        public override void LoadData(SELVAROEntities model, bool refreshOnly )
        {
            if (!refreshOnly)
            {
                _listaRadnika.Clear();
            }

            try
            {

               var result = model.SELVARO_REP_StaniceStanjeSummary(2, 2);
               // Enumerate the results returned by a stored procedure. 
               using (var enumerator = result.GetEnumerator())
               {
                   while (enumerator.MoveNext())
                   {
                       SELVARO_REP_StaniceStanjeSummary_Result1 podatak = enumerator.Current;
                       RadnikData pd = null;
                       if (refreshOnly)
                       {
                           // If no entry matches, the row is added as a new entry just below.
                           pd = _listaRadnika.Where(i => i.stnID == podatak.stnID).FirstOrDefault();
                       }


                       if (pd == null)
                       {
                           pd = new RadnikData();
                           _listaRadnika.Add(pd);
                       }

                       
                           #region kreiramo podatak

                           // Station fields are copied only when das_version differs from the
                           // stored DasV, so a station row that has not changed is left as it is.
                           if (pd.DasV != podatak.das_version)
                           {   
                                   pd.NazivStanice = podatak.nazivStanice;
                                   pd.stnID = podatak.stnID;
                                   pd.stnACTlogID = podatak.stnACTlogID;
                                   pd.DasV = podatak.das_version;
                           }


                           // The user group is set when stkLogID is present and dps_version
                           // differs from DpsV. It is cleared when dps_version is null. If
                           // stkLogID is null while dps_version is not, the old values remain.
                           if (podatak.stkLogID != null && pd.DpsV !=podatak.dps_version)
                           {
                                   
                                   pd.stkLogID = podatak.stkLogID;
                                   pd.Korisnik = podatak.uName;
                                   pd.UID = podatak.uID;
                                   pd.DpsV = podatak.dps_version;
                           }
                           else if (podatak.dps_version == null)
                           {
                                   pd.stkLogID=null;
                                   pd.Korisnik = null;
                                   pd.UID = null;
                                   pd.DpsV = null;
                           }

                           
                           // The module group follows stmodLogID instead: it is copied when that
                           // ID is present and dpm_version differs from DpmV, and cleared when the
                           // ID is null.
                           if (podatak.stmodLogID != null && pd.DpmV != podatak.dpm_version)
                           {
                                   pd.stmodLogID = podatak.stmodLogID;
                                   pd.logApModID = podatak.logApModID;
                                   pd.NazivModula = podatak.nazivModula;
                                   pd.DpmV = podatak.dpm_version;
                           }
                           else if (podatak.stmodLogID == null)
                           {
                                   pd.stmodLogID = null;
                                   pd.logApModID = null;
                                   pd.NazivModula = null;
                                   pd.DpmV = null;
                           }

                           // Every row gets its documents processed. In refresh mode the version
                           // check inside processDokChanges decides whether they are actually
                           // reloaded.
                           processDokChanges(pd, model, refreshOnly);

                           #endregion

                   }
               }
                // Line states for all entries are loaded only on a full rebuild.
                if (!refreshOnly) loadAllLineStates(model);
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// In refresh mode, this compares the stored document version for the entry's stmodLogID
        /// with the highest DpdV among its current documents, and reloads only when the two differ.
        /// Otherwise it always reloads. logApModID 3, 4 and 5 each use their own procedure. Any
        /// other value, including null, clears Dokumenti and DokTitle.
        /// </summary>
        protected override void processDokChanges(RadnikData pd, SELVAROEntities model, bool refreshOnly)
        {
            bool needRefresh = true;

            if (refreshOnly)
            {
                ObjectResult<byte[]> result = model.SELVARO_REP_DPD_version_by_stmodlogID(pd.stmodLogID);
                SQLRowVersion storedVersion = (SQLRowVersion)result.FirstOrDefault();

                // A null Dokumenti gives a null existing version, so only a null stored version
                // then skips the reload.
                SQLRowVersion existingVersion = pd.Dokumenti != null ? pd.Dokumenti.Where(i => i.DpdV != null).Max(i => i.DpdV) : null;
                needRefresh = storedVersion != existingVersion;
            }
            if (needRefresh)
            {
                if (pd.logApModID == 3)
                {

                    // Each result row becomes a PikerPristupDokumentu. An empty version array is
                    // stored as null, so it compares the same as a missing version.
                    var result = model.SELVARO_REP_DPD_Pikeri_SUM_Odvajanje(4, pd.stmodLogID);
                    BindingList<PikerPristupDokumentu> listaDokumenata = new BindingList<PikerPristupDokumentu>();
                    foreach (var podatak in result)
                    {
                        PikerPristupDokumentu pdp = new PikerPristupDokumentu()
                        {
                            DokLogID = podatak.dokLogID,
                            DokID = podatak.dokID,
                            DpdV = podatak.version != null && podatak.version.Length > 0 ? podatak.version : null,
                            vreme = podatak.vreme,
                            stModLogID = podatak.stmodLogID,
                            parentID = podatak.parentID,
                            BrojDokumenta = podatak.brojDokumenta
                        };
                        listaDokumenata.Add(pdp);

                        // The assignment runs inside the loop, so after the last row DokTitle
                        // joins every document number, for example 101 and 102 give "101,102".
                        pd.Dokumenti = listaDokumenata;
                        pd.DokTitle = string.Join(",", (from i in pd.Dokumenti
                                                        select i.BrojDokumenta).ToArray());
                    }
                    // When there are no rows, Dokumenti goes back to null instead of an empty
                    // list. processLineChanges treats null as an entry with no documents.
                    if (listaDokumenata.Count == 0)
                    {
                        listaDokumenata = null;
                        pd.Dokumenti = null;
                        pd.DokTitle = null;
                    }

                }
                else if (pd.logApModID == 4)
                {
                    var result = model.SELVARO_REP_DPD_Pikeri_SUM_Ulaganje(4, pd.stmodLogID);
                    BindingList<PikerPristupDokumentu> listaDokumenata = new BindingList<PikerPristupDokumentu>();
                    foreach (var podatak in result)
                    {
                        PikerPristupDokumentu pdp = new PikerPristupDokumentu()
                        {
                            DokLogID = podatak.dokLogID,
                            DokID = podatak.dokID,
                            DpdV = podatak.version != null && podatak.version.Length > 0 ? podatak.version : null,
                            vreme = podatak.vreme,
                            stModLogID = podatak.stmodLogID,
                            parentID = podatak.parentID,
                            BrojDokumenta = podatak.brojDokumenta,
                            BrojGrupeDokumenata = podatak.brojGrupeDokumenata,
                            IdGrupeDokumenata=podatak.priDobID
                        };
                        listaDokumenata.Add(pdp);

                        pd.Dokumenti = listaDokumenata;
                        // The title here joins the distinct BrojGrupeDokumenata values, so
                        // documents in groups 7, 7 and 9 give "7,9".
                        pd.DokTitle = string.Join(",", (from i in pd.Dokumenti
                                                        select i.BrojGrupeDokumenata).Distinct().ToArray());
                    }
                    if (listaDokumenata.Count == 0)
                    {
                        listaDokumenata = null;
                        pd.Dokumenti = null;
                        pd.DokTitle = null;
                    }
                }
                else if (pd.logApModID == 5)
                {
                    // This mode is built the same way as logApModID 3, with no group fields.
                    var result = model.SELVARO_REP_DPD_Pikeri_SUM_Popis(4, pd.stmodLogID);
                    BindingList<PikerPristupDokumentu> listaDokumenata = new BindingList<PikerPristupDokumentu>();
                    foreach (var podatak in result)
                    {
                        PikerPristupDokumentu pdp = new PikerPristupDokumentu()
                        {
                            DokLogID = podatak.dokLogID,
                            DokID = podatak.dokID,
                            DpdV = podatak.version != null && podatak.version.Length > 0 ? podatak.version : null,
                            vreme = podatak.vreme,
                            stModLogID = podatak.stmodLogID,
                            parentID = podatak.parentID,
                            BrojDokumenta = podatak.brojDokumenta
                        };
                        listaDokumenata.Add(pdp);

                        pd.Dokumenti = listaDokumenata;
                        pd.DokTitle = string.Join(",", (from i in pd.Dokumenti
                                                        select i.BrojDokumenta).ToArray());
                    }
                    if (listaDokumenata.Count == 0)
                    {
                        listaDokumenata = null;
                        pd.Dokumenti = null;
                        pd.DokTitle = null;
                    }
                }
                else
                { 

                        pd.Dokumenti = null;
                        pd.DokTitle = null;

                }
            }
        }

  
        /// <summary>
        /// Sends the entry's DokLogIDs to the line procedure for its logApModID and copies the
        /// first and last change times, a percentage, a version and a count into the entry. It
        /// returns true when figures were written, or when the entry has no documents and all line
        /// fields are cleared. It returns false when the procedure returns no row or when
        /// logApModID is not 3, 4 or 5.
        /// </summary>
        protected override bool processLineChanges(RadnikData pd, SELVAROEntities model)
        {
            // aam scales each ratio below to a percentage.
            int aam = 100;
            bool Ok = false;
            if (pd.Dokumenti != null)
            {
                // Documents without a DokLogID are left out. IDs 12 and 15 become the argument
                // "12,15".
                int[] dokIDs = (from i in pd.Dokumenti
                               where i.DokLogID.HasValue
                               select i.DokLogID.Value).ToArray();

                string argDocIDs = dokIDs != null?string.Join<int>(",", dokIDs):null;


                switch (pd.logApModID)
                { 
                    case 3:
                        #region obrada PIKERI ODVAJANJE
                        var resodv = model.SELVARO_REP_DML_Pikeri_SUM_Odvajanje(argDocIDs);
                        SELVARO_REP_DML_Pikeri_SUM_Odvajanje_Result dataOdv = resodv.FirstOrDefault();
                        if (dataOdv != null)
                        {
                            pd.PoslednjaPromenaLinija = dataOdv.maxvr;
                            pd.PrvaPromenaLinija = dataOdv.minvr;
                            // The ratio of picked to requested, scaled to a percentage: 30 picked
                            // of 120 requested gives 25. Nothing requested shows as 0.
                            pd.Preostalo = dataOdv.trazeno != 0 ? dataOdv.pikirano / dataOdv.trazeno * aam : 0;
                            pd.LinijeV = dataOdv.verzija != null && dataOdv.verzija.Length > 0 ? dataOdv.verzija : null;
                            pd.LinijeCount = dataOdv.broj;
                            Ok = true;
                        }
                        #endregion
                        break;
                    case 4:
                        #region obradaProgram
                        // Two procedures feed this case: a per-station sum, which also takes
                        // stnID, and a total over the same document IDs.
                        var resUlo = model.SELVARO_REP_DML_Pikeri_SUM_Ulaganje(argDocIDs, pd.stnID);
                        var resUlut = model.SELVARO_REP_DML_Pikeri_TOTAL_Prijem(argDocIDs);
                        SELVARO_REP_DML_Pikeri_SUM_Ulaganje_Result dataUlo = resUlo.FirstOrDefault();

                        if (dataUlo != null)
                        {
                            decimal? popisano = null;
                            decimal? maxpopisano=null;

                            SELVARO_REP_DML_Pikeri_TOTAL_Prijem_Result dataUlut = resUlut.FirstOrDefault();
                            if (dataUlut != null)
                            {
                                popisano = dataUlut.ulozeno;
                                maxpopisano = dataUlut.maxul;
                            }


                            pd.PoslednjaPromenaLinija = dataUlo.maxvreme;
                            pd.PrvaPromenaLinija = dataUlo.minvreme;
                            // Preostalo is the total ulozeno over the station's ulozeno times 100,
                            // so 50 of 200 gives 25. A missing or non-positive value gives 0.
                            if (popisano != null && dataUlo.ulozeno != null && popisano.Value > 0 && dataUlo.ulozeno > 0)
                                pd.Preostalo = popisano / dataUlo.ulozeno * aam;
                            else
                                pd.Preostalo = 0;
                            
                                // SubPreostalo is the station's ulozeno over the total maxul times
                                // 100, so 200 of 400 gives 50. A missing or non-positive value
                                // gives 0.
                                if (maxpopisano != null && dataUlo.ulozeno != null && maxpopisano.Value > 0 && dataUlo.ulozeno > 0)
                                pd.SubPreostalo = dataUlo.ulozeno /maxpopisano * aam;
                            else
                                pd.SubPreostalo = 0;



                            pd.LinijeV = dataUlo.verzija != null && dataUlo.verzija.Length > 0 ? dataUlo.verzija : null;
                            pd.LinijeCount = dataUlo.broj;
                            Ok = true;
                        }
                        #endregion
                        break;
                    case 5:
                        #region obrada POPISA
                        var resPop = model.SELVARO_REP_DML_Pikeri_SUM_Popis(argDocIDs, pd.stnID);


                        var resPot = model.SELVARO_REP_DML_Pikeri_TOTAL_Popis(argDocIDs);
                        SELVARO_REP_DML_Pikeri_SUM_Popis_Result dataPop = resPop.FirstOrDefault();
                        if (dataPop != null)
                        {

                            decimal? popisano = null;
                            decimal? maxpopisano = null;

                            SELVARO_REP_DML_Pikeri_TOTAL_Popis_Result dataPot = resPot.FirstOrDefault();
                            // LinijeCount takes the station sum's broj only when the total
                            // procedure also returns a row. Otherwise it is set to 0.
                            if (dataPot != null)
                            {
                                maxpopisano = dataPot.maxpopisano;
                                popisano = dataPot.popisano;
                                pd.LinijeCount = dataPop.broj;
                            }
                            else
                            {
                                pd.LinijeCount = 0;
                            }

                            pd.PoslednjaPromenaLinija = dataPop.maxvreme;
                            pd.PrvaPromenaLinija = dataPop.minvreme;
                            // Preostalo is the station's popisano over the total maxpopisano times
                            // 100, so 30 of 60 gives 50. A missing or non-positive value gives
                            // null here, not 0, and SubPreostalo is always null in this mode.
                            if (maxpopisano != null && dataPop.popisano !=null && maxpopisano.Value > 0 && dataPop.popisano > 0)
                                pd.Preostalo = dataPop.popisano / maxpopisano * aam;
                            else
                                pd.Preostalo = null;
                            pd.SubPreostalo = null;


                            pd.LinijeV = dataPop.verzija != null && dataPop.verzija.Length > 0 ? dataPop.verzija : null;
                            Ok = true;

                        }
                        #endregion
                        break;
                }

            }
            else
            {
                // With no documents, every line field is cleared and the call still reports a
                // change.
                pd.PoslednjaPromenaLinija = null;
                pd.PrvaPromenaLinija = null;
                pd.Preostalo = null;
                pd.SubPreostalo = null;
                pd.LinijeV = null;
                pd.LinijeCount = null;
                Ok = true;
            }

            return Ok;
        }

        /// <summary>
        /// Reads the latest versions of the three field groups from the change procedure. When any
        /// of them, or the current list count, differs from the values stored in the fields, it
        /// refreshes the list with LoadData(model, true), stores the new values and returns true.
        /// If the procedure returns no row, nothing is refreshed.
        /// </summary>
        protected override bool processRadnikListChanges(SELVAROEntities model)
        {
            bool needRefresh = false;

            var res = model.SELVARO_REP_PromeneListeStanica();
            SELVARO_REP_PromeneListeStanica_Result1 podatak = res.FirstOrDefault();
            if (podatak != null)
            {
                SQLRowVersion argdasV = podatak.dasV;
                SQLRowVersion argdpsV = podatak.dpsV;
                SQLRowVersion argdpmV = podatak.dpmV;

                // The count is read before LoadData runs, so if the refresh adds entries, the next
                // poll sees a new count and refreshes once more.
                Nullable<int> argcount = _listaRadnika.Count();

                if (argcount != countp || argdasV != dasVp || argdpsV != dpsVp || argdpmV != dpmVp)
                {
                    this.LoadData(model, true);
                    needRefresh = true;

                    dasVp = argdasV;
                    dpsVp = argdpsV;
                    dpmVp = argdpmV;
                    countp = argcount;

                }
            }

            return needRefresh;

        }


        /// <summary>
        /// Checks every entry: it first refreshes the entry's documents, then asks
        /// SELVARO_REP_DML_MAXv for the highest line version among the entry's distinct DokLogIDs.
        /// An entry is selected when that version is newer than its LinijeV. It is also selected
        /// when it has no documents but still shows a positive LinijeCount, so the old figures get
        /// cleared. Selecting an entry with logApModID 4 or 5 also selects every entry of that
        /// mode.
        /// </summary>
        protected override bool processLineChanges(SELVAROEntities model)
        {
            bool needRefresh = false;
            List<RadnikData> neededRefresh = new List<RadnikData>();
            foreach (RadnikData pd in _listaRadnika)
            {

                processDokChanges(pd, model, true);

                if (pd.Dokumenti != null)
                {

                    int[] dokids = (from i in pd.Dokumenti where i.DokLogID.HasValue
                                   select i.DokLogID.Value).Distinct().ToArray();
                    if (dokids != null && dokids.Length > 0)
                    {
                       var res=model.SELVARO_REP_DML_MAXv(string.Join(",", dokids));
                        SQLRowVersion dokV=(SQLRowVersion) res.FirstOrDefault();
                        // A null dokV never selects the entry.
                        if (dokV != null && dokV>pd.LinijeV )
                        {
                            neededRefresh.Add(pd);
                            if (pd.logApModID.HasValue && pd.logApModID.Value == 4)
                            {
                                neededRefresh.AddRange(from i in _listaRadnika where i.logApModID.HasValue && i.logApModID.Value ==4 select i);
                            }
                            else if (pd.logApModID.HasValue && pd.logApModID.Value == 5)
                            {


                                neededRefresh.AddRange(from i in _listaRadnika where i.logApModID.HasValue && i.logApModID.Value == 5 select i);

                            }

                        }

                    }
                }
                else if(pd.LinijeCount!=null && pd.LinijeCount > 0)
                {
                    neededRefresh.Add(pd);
                    if (pd.logApModID.HasValue && pd.logApModID.Value == 4)
                    {
                        neededRefresh.AddRange(from i in _listaRadnika where i.logApModID.HasValue && i.logApModID.Value == 4 select i);
                    }
                    else if (pd.logApModID.HasValue && pd.logApModID.Value == 5)
                    {


                        neededRefresh.AddRange(from i in _listaRadnika where i.logApModID.HasValue && i.logApModID.Value == 5 select i);

                    } 
                }
                
            }


            // The mode-wide additions create duplicates, so entries are grouped by stnID and only
            // the first of each is kept. Each station is then recomputed once.
            neededRefresh = neededRefresh.GroupBy(i => i.stnID).Select(i => i.First()).ToList();
            foreach (RadnikData pd in neededRefresh)
            {
                // The |= keeps the result true once any entry reports a change, and every selected
                // entry is still processed.
                needRefresh |= processLineChanges(pd,model);
            }

            neededRefresh.Clear();
            neededRefresh = null;
            return needRefresh;
        }



        /// <summary>
        /// Adds nothing beyond the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
