/*
 * Manages station records in the SELVARO database and keeps an observable list of them for
 * binding. Every method opens its own context from ModelFactory.getSELVAROModel in a using block
 * and calls SaveChanges at most once, so the edits one method makes are written together. Only
 * LoadStanice touches lista. After a merge, activation, deactivation, removal or rename, the
 * caller has to call LoadStanice again to see the change. Stations are matched by stnID
 * throughout.
 */
using SolviTec.DataFactories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SolviTec.StaniceData
{
    public class StaniceData
    {
        /// <summary>
        /// Only LoadStanice fills this list; the other methods leave it unchanged.
        /// </summary>
        public ObservableCollection<StanicaModel> lista { get; set; }

        public StaniceData()
        {
            lista = new ObservableCollection<StanicaModel>();
        }

        public void LoadStanice()
        {
            // Clearing first keeps repeated loads from duplicating entries. ToList reads every row
            // before the context is disposed, and each entity is converted through the explicit
            // StanicaModel operator.
            lista.Clear();
            using (var selvaro = ModelFactory.getSELVAROModel())
            {
                var stations = selvaro.Stanice.ToList();
                if (stations != null && stations.Any())
                {
                    stations.ForEach(el => lista.Add((StanicaModel)el));
                }
            }
        }

        /// <summary>
        /// Moves all rows of fromStanica onto toStanica and deletes fromStanica. The stnID in all
        /// eight related tables is changed before the source row is removed, so no row still refers
        /// to it when the single SaveChanges runs. toStanica keeps its own name, type and active
        /// flag, but it takes over IDSTN and computerName as read from the passed model, not from
        /// the database.
        /// </summary>
        public void MergeStations(StanicaModel fromStanica, StanicaModel toStanica)
        {
            using (SELVAROEntities selvaro = ModelFactory.getSELVAROModel())
            {
                //PRIJEMILOCKS
                var prijemiLocks = selvaro.PrijemiLocks.Where(i => i.stnID == fromStanica.stnID).ToList();
                prijemiLocks.ForEach(el => el.stnID = toStanica.stnID);

                //PORUDZBINELOCKS
                var porudzbineLocks = selvaro.PorudzbineLocks.Where(i => i.stnID == fromStanica.stnID).ToList();
                porudzbineLocks.ForEach(el => el.stnID = toStanica.stnID);

                ////DNEVNIKAKTIVACIJESTANICA
                var dnevnik = selvaro.DnevnikAktivacijeStanica.Where(i => i.stnID == fromStanica.stnID).ToList();
                dnevnik.ForEach(el => el.stnID = toStanica.stnID);

                ////POPISISTANICE
                var popisiStanice = selvaro.PopisiStanice.Where(i => i.stnID == fromStanica.stnID).ToList();
                popisiStanice.ForEach(el => el.stnID = toStanica.stnID);

                ////PRIJEMISTANICE
                var prijemiStanice = selvaro.PrijemiStanice.Where(i => i.stnID == fromStanica.stnID).ToList();
                prijemiStanice.ForEach(el => el.stnID = toStanica.stnID);


                ////POPISILINIJEZADACI
                var popisiLinijeZadaci = selvaro.PopisiLinijeZadaci.Where(i => i.stnID == fromStanica.stnID).ToList();
                popisiLinijeZadaci.ForEach(el => el.stnID = toStanica.stnID);


                ////PORUDZBINEZADACILINIJE
                var porudzbineZadaciLinije = selvaro.PorudzbineZadaciLinije.Where(i => i.stnID == fromStanica.stnID).ToList();
                porudzbineZadaciLinije.ForEach(el => el.stnID = toStanica.stnID);


                ////PRIJEMIZADACILINIJE
                var prijemiZadaciLinije = selvaro.PrijemiZadaciLinije.Where(i => i.stnID == fromStanica.stnID).ToList();
                prijemiZadaciLinije.ForEach(el => el.stnID = toStanica.stnID);

                // First throws InvalidOperationException when no matching station exists. A
                // missing target or source therefore aborts the merge before anything is saved.
                Stanice toStation = selvaro.Stanice.First(i => i.stnID == toStanica.stnID);
                if (toStation != null)
                {
                    toStation.IDSTN = fromStanica.IDSTN;
                    toStation.computerName = fromStanica.computerName;
                }

                selvaro.Stanice.Remove(selvaro.Stanice.First(i => i.stnID == fromStanica.stnID));

                selvaro.SaveChanges();
            }

        }

        /// <summary>
        /// Returns true when DnevnikAktivacijeStanica, PopisiLinijeZadaci, PorudzbineZadaciLinije
        /// or PrijemiZadaciLinije refers to the station, and || skips the remaining queries once
        /// one has matched. PrijemiLocks, PorudzbineLocks, PopisiStanice and PrijemiStanice are not
        /// checked; those are the tables DeactivateStation and RemoveStation delete from outright.
        /// </summary>
        public bool CheckStationHasRecords(StanicaModel stanicaModel)
        {
            bool result = false;
            using (SELVAROEntities selvaro = ModelFactory.getSELVAROModel())
            {
                result = selvaro.DnevnikAktivacijeStanica.Any(i => i.stnID == stanicaModel.stnID);
                result = result || selvaro.PopisiLinijeZadaci.Any(i => i.stnID == stanicaModel.stnID);
                result = result || selvaro.PorudzbineZadaciLinije.Any(i => i.stnID == stanicaModel.stnID);
                result = result || selvaro.PrijemiZadaciLinije.Any(i => i.stnID == stanicaModel.stnID);

            }

            //FALSE znaci da mozemo da uklonimo stanicu, jer tada ne postoje entiteti te stanice
            return result;
        }

        /// <summary>
        /// Clears the active flag and deletes the station's rows in PrijemiLocks, PorudzbineLocks,
        /// PopisiStanice and PrijemiStanice. Rows in DnevnikAktivacijeStanica and the
        /// ...ZadaciLinije tables are kept. An unknown stnID changes nothing, and SaveChanges then
        /// has nothing to write.
        /// </summary>
        public void DeactivateStation(StanicaModel stanicaModel)
        {
            using (SELVAROEntities selvaro = ModelFactory.getSELVAROModel())
            {
                Stanice station = selvaro.Stanice.FirstOrDefault(i => i.stnID == stanicaModel.stnID);
                if (station != null)
                {
                    station.aktivna = false;

                    // Each Any check only skips a RemoveRange that would have nothing to delete.
                    if (selvaro.PrijemiLocks.Any(i => i.stnID == stanicaModel.stnID))
                    {
                        selvaro.PrijemiLocks.RemoveRange(selvaro.PrijemiLocks.Where(i => i.stnID == stanicaModel.stnID).ToList());
                    }
                    if (selvaro.PorudzbineLocks.Any(i => i.stnID == stanicaModel.stnID))
                    {
                        selvaro.PorudzbineLocks.RemoveRange(selvaro.PorudzbineLocks.Where(i => i.stnID == stanicaModel.stnID).ToList());
                    }
                    if (selvaro.PopisiStanice.Any(i => i.stnID == stanicaModel.stnID))
                    {
                        selvaro.PopisiStanice.RemoveRange(selvaro.PopisiStanice.Where(i => i.stnID == stanicaModel.stnID).ToList());
                    }

                    if (selvaro.PrijemiStanice.Any(i => i.stnID == stanicaModel.stnID))
                    {
                        selvaro.PrijemiStanice.RemoveRange(selvaro.PrijemiStanice.Where(i => i.stnID == stanicaModel.stnID).ToList());
                    }
                }
                selvaro.SaveChanges();
            }

        }
        /// <summary>
        /// Only sets the active flag back; rows deleted by DeactivateStation are not recreated.
        /// </summary>
        public void ActivateStation(StanicaModel stanicaModel)
        {
            using (SELVAROEntities selvaro = ModelFactory.getSELVAROModel())
            {
                Stanice station = selvaro.Stanice.FirstOrDefault(i => i.stnID == stanicaModel.stnID);
                if (station != null)
                {
                    station.aktivna = true;
                }
                selvaro.SaveChanges();
            }
        }


        /// <summary>
        /// Deletes the same four kinds of rows as DeactivateStation, unlinks the ...ZadaciLinije
        /// rows by setting their stnID to null, and then removes the station itself. Nothing is
        /// saved when the station is not found.
        /// </summary>
        public void RemoveStation(StanicaModel stanicaModel)
        {
            using (SELVAROEntities selvaro = ModelFactory.getSELVAROModel())
            {
                Stanice station = selvaro.Stanice.FirstOrDefault(i => i.stnID == stanicaModel.stnID);
                if (station != null)
                {
                    if (selvaro.PrijemiLocks.Any(i => i.stnID == stanicaModel.stnID))
                    {
                        selvaro.PrijemiLocks.RemoveRange(selvaro.PrijemiLocks.Where(i => i.stnID == stanicaModel.stnID).ToList());
                    }
                    if (selvaro.PorudzbineLocks.Any(i => i.stnID == stanicaModel.stnID))
                    {
                        selvaro.PorudzbineLocks.RemoveRange(selvaro.PorudzbineLocks.Where(i => i.stnID == stanicaModel.stnID).ToList());
                    }
                    if (selvaro.PopisiStanice.Any(i => i.stnID == stanicaModel.stnID))
                    {
                        selvaro.PopisiStanice.RemoveRange(selvaro.PopisiStanice.Where(i => i.stnID == stanicaModel.stnID).ToList());
                    }

                    if (selvaro.PrijemiStanice.Any(i => i.stnID == stanicaModel.stnID))
                    {
                        selvaro.PrijemiStanice.RemoveRange(selvaro.PrijemiStanice.Where(i => i.stnID == stanicaModel.stnID).ToList());
                    }

                    // Unlike the rows removed above, these rows are kept and only lose their link
                    // to the station.
                    selvaro.PopisiLinijeZadaci.Where(i => i.stnID == stanicaModel.stnID).ToList().ForEach(el => el.stnID = null);
                    selvaro.PorudzbineZadaciLinije.Where(i => i.stnID == stanicaModel.stnID).ToList().ForEach(el => el.stnID = null);
                    selvaro.PrijemiZadaciLinije.Where(i => i.stnID == stanicaModel.stnID).ToList().ForEach(el => el.stnID = null);



                    selvaro.Stanice.Remove(station);
                    selvaro.SaveChanges();
                }
            }

        }

        /// <summary>
        /// stariNaziv is used only in the error text. When stnID is not found, an Exception is
        /// thrown whose message names the id and the old name.
        /// </summary>
        public void ChangeStationsName(short stnID, string stariNaziv, string noviNaziv)
        {
            using (SELVAROEntities selvaro = ModelFactory.getSELVAROModel())
            {
                Stanice station = selvaro.Stanice.FirstOrDefault(i => i.stnID == stnID);
                if (station != null)
                {
                    station.nazivStanice = noviNaziv;
                    selvaro.SaveChanges();
                    // Returning here skips the throw below once the new name is saved.
                    return;
                }
                throw new Exception(string.Format("Stanica {0}:\"{1}\" nije pronađena u bazi podataka.", stnID, stariNaziv));
            }
        }

    }
}
