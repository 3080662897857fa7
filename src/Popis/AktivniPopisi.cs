/*
 * Keeps an Entity Framework context and a bindable list of open Popisi rows. Each row is wrapped
 * in a PopisiAgregat with its PopisiLinijeZadaci count and version and status ranges, and callers
 * can create, edit, delete and close rows through it. pribaviListuPopisa disposes and recreates
 * the context before each full query. The sync methods instead take changed IDs, reload only those
 * rows and patch the lists in place, falling back to a full reload once the list holds more
 * entries than the linecount passed in. The selected entry, trenutniPopis, gets its lines and
 * station assignments built into its linije and stanice lists. All lists are cleared and refilled
 * rather than replaced, so bound controls keep the same instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Validation;
using System.Linq;

namespace SolviTec.Popis
{
    /// <summary>
    /// Call Dispose to release the context; afterwards the list and context are null.
    /// </summary>
    public class AktivniPopisi: IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// The one list instance exposed by ListaPopisa and returned by pribaviListuPopisa; reloads
        /// clear and refill it rather than replacing it.
        /// </summary>
        private BindingList<PopisiAgregat> listaPopisa = null;

        /// <summary>
        /// Created in the constructor and replaced by cleanupData on every full reload, so entities
        /// from an earlier load belong to a disposed context.
        /// </summary>
        private SELVAROEntities model = null;

        public event PropertyChangedEventHandler PropertyChanged;

        public BindingList<PopisiAgregat> ListaPopisa
        {
            get {  return listaPopisa; }
        }

        /// <summary>
        /// The selected entry, used by the station and line methods; nothing here reloads when it
        /// is set.
        /// </summary>
        private PopisiAgregat _currentPopis = null;

        /// <summary>
        /// Opens a context at once, although the first pribaviListuPopisa call disposes it and
        /// opens a new one.
        /// </summary>
        public AktivniPopisi()
        {
            listaPopisa = new BindingList<PopisiAgregat>();
            model = SolviTec.DataFactories.ModelFactory.getSELVAROModel();
        }

        public void osveziListuPopisa()
        {
            pribaviListuPopisa();
        }

        /// <summary>
        /// Assigning this does not load anything; call getLinijePopisa or getStanice afterwards to
        /// fill the selected entry's lists.
        /// </summary>
        public PopisiAgregat trenutniPopis
        {
            get
            {
                return _currentPopis;
            }
            set
            {
                _currentPopis = value;
            }
        }

        /// <summary>
        /// Full reload: the list is emptied first, so if the query fails the list stays empty. On
        /// success the same list instance is returned, now holding new PopisiAgregat objects.
        /// </summary>
        public BindingList<PopisiAgregat> pribaviListuPopisa()
        {
            listaPopisa.Clear();
            try
            {
                // A new context means the query reads current database values instead of entities
                // already tracked by the old context.
                cleanupData();

                // Only counts below sinhronizovan are listed, as syncPopise keeps them. The query is
                // deferred and runs in the foreach, so database errors are raised inside this try
                // and wrapped.
                var lista = from pr in model.Popisi
                            where pr.stID < (sbyte)StatusiEnum.ESTATPOP.sinhronizovan
                            select new PopisiAgregat
                            {
                                // Example: lines with versions 3, 3 and 5 give brojLinijaPopisa 3,
                                // minZversion 3 and maxZversion 5; the zstID range is built the
                                // same way.
                                popis = pr,
                                brojLinijaPopisa = pr.PopisiLinijeZadaci.Count,
                                maxZversion = pr.PopisiLinijeZadaci.Max(i => i.version),
                                minZversion = pr.PopisiLinijeZadaci.Min(i => i.version),
                                maxZstatus = pr.PopisiLinijeZadaci.Max(i => i.zstID),
                                minZstatus = pr.PopisiLinijeZadaci.Min(i => i.zstID)
                            };

                foreach (var pop in lista)
                {
                    listaPopisa.Add(pop);
                }
            }
            catch(Exception x)
            {
                // The original exception is kept as the inner exception.
                throw new Exception("Došlo je do greške prilikom pribavljanja liste dokumenata.", x);
            }
            return listaPopisa;
        }

        /// <summary>
        /// Builds one PopisiAgregat by ID; returns null when no row matches.
        /// </summary>
        private PopisiAgregat pribaviPopis(int popID)
        {
            PopisiAgregat retVal = null;
            try
            {
                // Runs in the current context, so the counts already listed stay tracked by it.
                var lista = from pr in model.Popisi
                            where pr.popID == popID
                            select new PopisiAgregat
                            {
                                popis = pr,
                                brojLinijaPopisa = pr.PopisiLinijeZadaci.Count,
                                maxZversion = pr.PopisiLinijeZadaci.Max(i => i.version),
                                minZversion = pr.PopisiLinijeZadaci.Min(i => i.version),
                                maxZstatus = pr.PopisiLinijeZadaci.Max(i => i.zstID),
                                minZstatus = pr.PopisiLinijeZadaci.Min(i => i.zstID)
                            };
                // Any and FirstOrDefault each send the query to the database, so the row is read
                // twice.
                if (lista.Any())
                {
                    retVal = lista.FirstOrDefault();
                }
            }
            catch (Exception x)
            {
                throw new Exception("Došlo je do greške prilikom pribavljanja dokumenata.", x);
            }
            return retVal;
        }

        /// <summary>
        /// Creates a row with status kreiran and the current time as tzapoceto. It saves
        /// immediately, then does a full reload so the new row appears in the list.
        /// </summary>
        public void dodajNoviPopis(string naziv, string lokacija)
        {
            try
            {
                // Null, empty and whitespace-only values are all rejected; the ArgumentException
                // reaches the caller unwrapped.
                if (naziv == null || naziv.Trim() == "")
                {
                    throw new ArgumentException("Obavezno je navesti naziv dokumenata.");
                }
                if (lokacija == null || lokacija.Trim() == "")
                {
                    throw new ArgumentException("Obavezno je uneti lokaciju.");
                }
                
                Popisi p = new Popisi()
                {
                    naziv = naziv,
                    lokacija = lokacija,
                    stID = (sbyte)StatusiEnum.ESTATPOP.kreiran,
                    tzapoceto = DateTime.Now
                };
                model.Popisi.Add(p);
                model.SaveChanges();

                // The reload builds new PopisiAgregat objects, so any entry the caller held from
                // before, including trenutniPopis, is no longer in the list.
                osveziListuPopisa();

            }
            catch (Exception x)
            {
                throw x;
            }
        }
        /// <summary>
        /// A null ID or a row at or past sinhronizovan throws. A missing row does nothing. Every
        /// failure, validation included, is rethrown as a plain Exception.
        /// </summary>
        public void izmeniPopis(int? popID, string naziv, string lokacija)
        {
            try
            {
                if (popID.HasValue)
                {
                    if (naziv == null || naziv.Trim() == "")
                    {
                        throw new ArgumentException("Obavezno je navesti naziv dokumenata.");
                    }
                    if (lokacija == null || lokacija.Trim() == "")
                    {
                        throw new ArgumentException("Obavezno je uneti lokaciju.");
                    }

                    // Find checks the context's tracked entities before querying the database.
                    var upopis = model.Popisi.Find(popID);
                    if (upopis != null)
                    {
                        // Rows already at sinhronizovan or beyond are locked against edits.
                        if (upopis.stID < (sbyte)StatusiEnum.ESTATPOP.sinhronizovan)
                        {
                            upopis.naziv = naziv;
                            upopis.lokacija = lokacija;
                            model.SaveChanges();

                            osveziListuPopisa();
                        }
                        else
                        {
                            throw new Exception($"Popis '{upopis.naziv}'({upopis.popID:0}) je već poslat u NAVision.");
                        }
                    }
                }
                else
                {
                    throw new ArgumentException("ID dokumenata nije dostavljen.");
                }
            }
            catch (Exception x)
            {
                // With a null popID the formatted ID is empty, giving "Popis ()". The inner
                // exception's message is appended to the text rather than attached.
                throw new Exception($"Popis ({popID:0}) ne može da se menja. \n\r {x.Message + (x.InnerException != null ? "\n\r" + x.InnerException.Message : "") }");
            }
        }
        /// <summary>
        /// Unlike izmeniPopis, a null ID or a missing row returns silently; only a locked row or a
        /// database error throws.
        /// </summary>
        public void brisiPopis(int? popID)
        {
            try
            {
                if (popID.HasValue)
                {
                    var upopis = model.Popisi.Find(popID);
                    if (upopis != null)
                    {
                        if (upopis.stID < (sbyte)StatusiEnum.ESTATPOP.sinhronizovan)
                        {
                            // The row is deleted and saved at once, followed by a full reload.
                            model.Popisi.Remove(upopis);
                            model.SaveChanges();

                            osveziListuPopisa();
                        }
                        else
                        {
                            throw new Exception($"Popis '{upopis.naziv}'({upopis.popID:0}) je već poslat u NAVision.");
                        }
                    }
                }
            }
            catch (Exception x)
            {
                throw new Exception($"Popis ({popID:0}) ne može da se briše. \n\r {x.Message + (x.InnerException != null ? "\n\r" + x.InnerException.Message : "")}");
            }
        }


        /// <summary>
        /// Does nothing when selpop is null. selpop.popis is reloaded through the current context,
        /// so it should come from the latest load.
        /// </summary>
        public void zakljuciPopis(PopisiAgregat selpop)
        {
            try
            {
                if (model != null && selpop != null)
                {
                    // Refreshes the row from the database before the procedure runs.
                    model.Entry<Popisi>(selpop.popis).Reload();
                    try
                    {
                        // The status is set to sinhronizovan and saved only after the stored
                        // procedure returns normally; if it throws, stID is left as it was. The
                        // list is not updated here; a later syncPopise or full reload drops the
                        // entry.
                        model.SELVARO_P_S_ZakljuciPopis_NAV(selpop.popis.popID);
                        selpop.popis.stID = (sbyte)StatusiEnum.ESTATPOP.sinhronizovan;
                        model.SaveChanges();
                        
                    }
                    catch (Exception x)
                    {
                        // The procedure's message is joined with no separator, and no inner
                        // exception is attached.
                        throw new Exception("Pojavio se problem prilikom predaje dokumenata u NAV bazu." + x.Message + (x.InnerException != null ? "\n\r" + x.InnerException.Message : ""));
                    }
                }
            }
            catch (Exception x)
            {
                throw x;
            }
        }
        /// <summary>
        /// Applies change notifications for Popisi rows by ID, either through a full reload or by
        /// patching the list entry by entry.
        /// </summary>
        public void syncPopise(int[] popIDs, int? linecount)
        {
            try
            {
                // Change detection is switched off while many entities are reloaded. The finally
                // block turns it back on, on whichever context is current, including a new one
                // created by a full reload.
                model.Configuration.AutoDetectChangesEnabled = false;
                // A null linecount makes this lifted comparison false, so no full reload happens.
                // With 12 listed entries and linecount 10, the whole list is reloaded and popIDs
                // are ignored.
                if (listaPopisa.Count() > linecount)
                {
                    pribaviListuPopisa();
                }
                else if (popIDs != null)
                {
                    foreach (int popID in popIDs)
                    {
                        // Find may return a tracked instance with stale values, so Reload
                        // overwrites it with the current database row. Missing IDs are skipped.
                        var p = model.Popisi.Find(popID);
                        if (p != null)
                        {
                            model.Entry<Popisi>(p).Reload();

                            PopisiAgregat zp = listaPopisa.Where(i => i.popis.popID == popID).FirstOrDefault();

                            // A count that reached sinhronizovan is dropped from the open list.
                            // Listed counts below that keep the values they were loaded with.
                            if (zp != null && zp.popis.stID >= (sbyte)StatusiEnum.ESTATPOP.sinhronizovan) //ako se radi o popisu koji u navu dostavljen i sinhronizovan removujemo iz liste
                            {
                                listaPopisa.Remove(zp);
                                continue;
                            }

                            // A changed count not yet in the list and below sinhronizovan is loaded
                            // with its line aggregates and appended.
                            if (zp == null && p.stID < (sbyte)StatusiEnum.ESTATPOP.sinhronizovan)
                            {
                                // pribaviPopis can return null if the row vanished between the
                                // Find and this query, so the null check is needed.
                                zp = pribaviPopis(popID);
                                if (zp != null) listaPopisa.Add(zp);
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                throw x;
            }
            finally
            {
                model.Configuration.AutoDetectChangesEnabled = true;
            }
        }

        /// <summary>
        /// Applies change notifications for PopisiLinijeZadaci rows to the selected entry's linije.
        /// </summary>
        public void syncPopisLinije(int[] popaIDs, int? linecount)
        {
            try
            {
                model.Configuration.AutoDetectChangesEnabled = false;
                // The threshold is compared with the number of listed Popisi, the same test as in
                // syncPopise.
                if (listaPopisa.Count() > linecount)
                {
                    pribaviListuPopisa();
                }
                else if (popaIDs != null)
                {
                    foreach (int popaID in popaIDs)
                    {
                        var p = model.PopisiLinijeZadaci.Find(popaID);
                        if (p != null)
                        {
                            model.Entry<PopisiLinijeZadaci>(p).Reload();

                            // Requires _currentPopis and its linije to be set, as getLinijePopisa
                            // does; otherwise the lookup throws and the exception is rethrown.
                            LinijaPopisa zp = _currentPopis.linije.Where(i => i.popaID == p.popaID).FirstOrDefault();

                            // A line not yet shown is built and appended; a known line is
                            // overwritten in place, so its list position stays the same.
                            if (zp == null)
                            {
                                zp = new LinijaPopisa();
                                popuniLinijuPopisa(ref zp, p);
                                _currentPopis.linije.Add(zp);
                            }
                            else
                            {
                                popuniLinijuPopisa(ref zp, p);
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                throw x;
            }
            finally
            {
                model.Configuration.AutoDetectChangesEnabled = true;
            }
        }

        /// <summary>
        /// Copies a PopisiLinijeZadaci row and its article, unit and station names into a
        /// LinijaPopisa, then classifies its address.
        /// </summary>
        private void popuniLinijuPopisa(ref LinijaPopisa pl, PopisiLinijeZadaci ps)
        {
            try
            {
                if (pl != null && ps != null)
                {
                    pl.adresa = ps.adrpolice;
                    pl.artID = ps.artID;
                    pl.artikal = ps.Artikli.artikal;
                    pl.kolicina = ps.kolicina;
                    pl.opis = ps.Artikli.opis;
                    pl.popaID = ps.popaID;
                    pl.popID = ps.popID;
                    pl.sifraJM = ps.Artikli.JediniceMere.sifraJM;
                    pl.stanica = ps.Stanice.nazivStanice;
                    pl.stnID = ps.stnID;
                    pl.vreme = ps.tzapoceto;
                }
                // These lines run outside the null check, so they always read ps.Artikli.
                pl.stdAdresa = ps.Artikli.adrpolice;
                pl.stdAdresa2 = ps.Artikli.adrpolice2;
                // Example: adresa "A1" with article addresses "A1" and "B2" gives primarna; "B2"
                // gives alternativna; anything else gives nepoznata. The primary address is tested
                // first, so it wins when both match.
                if (pl.adresa == pl.stdAdresa)
                {
                    pl.adrStatus = (byte)StatusiEnum.ESTATADR.primarna;
                }
                else if (pl.adresa == pl.stdAdresa2)
                {
                    pl.adrStatus = (byte)StatusiEnum.ESTATADR.alternativna;
                }
                else
                {
                    pl.adrStatus = (byte)StatusiEnum.ESTATADR.nepoznata;
                }
                // The string is the enum member's name, shown next to the numeric status.
                pl.adrStatusString = ((StatusiEnum.ESTATADR)pl.adrStatus).ToString();
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        /// <summary>
        /// Rebuilds the whole station list of the selected entry through ReloadStanice, with change
        /// detection off during the query.
        /// </summary>
        public void syncPopiseStanice(PopisChangePoller.PopStanID[] pstnIDs, int? linecount)
        {
            try
            {
                model.Configuration.AutoDetectChangesEnabled = false;
                ReloadStanice();
            }
            catch (Exception x)
            {
                throw x;
            }
            finally
            {
                model.Configuration.AutoDetectChangesEnabled = true;
            }

        }
        /// <summary>
        /// Disposes the current context and opens a new one, dropping every tracked entity.
        /// </summary>
        private void cleanupData()
        {
            if (model != null)
            {
                model.Dispose();
                model = null;
            }
            model = SolviTec.DataFactories.ModelFactory.getSELVAROModel();
        }

        /// <summary>
        /// Returns null when no entry is selected. Otherwise it returns the selected entry's
        /// stanice list, reused across calls and refilled.
        /// </summary>
        public BindingList<StaniceAgregat> getStanice()
        {
            if (_currentPopis != null)
            {
                ReloadStanice();
                    
                return _currentPopis.stanice;
            }
            return null;
        }

        /// <summary>
        /// Builds one StaniceAgregat per station from the SELVARO_VW_Stanice_Popisi rows, judged
        /// against the selected entry. With no selection it does nothing.
        /// </summary>
        public void ReloadStanice()
        {
            if (_currentPopis != null)
            {
                var staniceBL = (from vstnpop in model.SELVARO_VW_Stanice_Popisi
                                 group vstnpop by vstnpop.stnID into vstanice_group
                                 select new StaniceAgregat
                                 {
                                     // Example: a station whose rows have popID 5, 7 and null,
                                     // with 5 selected, gets dodeljena true and dokumenata 2, and
                                     // nepoznateAdrese from the popID 5 row. A station with no row
                                     // for 5 gets nepoznateAdrese false and dodeljena false.
                                     stnID = vstanice_group.FirstOrDefault().stnID,
                                     nepoznateAdrese = vstanice_group.Where(i => i.popID == _currentPopis.popis.popID).Any() ? (bool)vstanice_group.Where(i => i.popID == _currentPopis.popis.popID).FirstOrDefault().nepAdrese : false,
                                     nazivStanice = vstanice_group.FirstOrDefault().nazivStanice,
                                     dodeljena = vstanice_group.Any(i => i.popID != null && i.popID == _currentPopis.popis.popID),
                                     dokumenata = vstanice_group.Where(i => i.popID != null).Select(i => i.popID).Distinct().Count()
                                 });
                // The list is created once and cleared afterwards, so controls bound to it keep
                // the same instance. The query only runs in the foreach below.
                if (_currentPopis.stanice == null)
                {
                    _currentPopis.stanice = new BindingList<StaniceAgregat>();
                }
                else
                {
                    _currentPopis.stanice.Clear();
                }
                foreach (var stn in staniceBL)
                {
                    _currentPopis.stanice.Add(stn);
                }
            }
        }
        
        /// <summary>
        /// Loads all lines of the selected entry into its linije list and returns it; returns null
        /// when no entry is selected.
        /// </summary>
        public BindingList<LinijaPopisa> getLinijePopisa()
        {
            if (_currentPopis != null)
            {
                // The join supplies the article's two standard addresses. adrStatus starts at 0
                // and is set in the loop below.
                var LinijeBL = (from pop in model.PopisiLinijeZadaci
                                join art in model.Artikli on
                                 pop.artID equals art.artID
                                where pop.popID == _currentPopis.popis.popID
                                select new LinijaPopisa
                                {
                                    popID = pop.popID,
                                    popaID = pop.popaID,
                                    artikal = pop.Artikli.artikal,
                                    opis = pop.Artikli.opis,
                                    adresa = pop.adrpolice,
                                    stdAdresa = art.adrpolice,
                                    stdAdresa2 = art.adrpolice2,
                                    kolicina = pop.kolicina,
                                    sifraJM = pop.Artikli.JediniceMere.sifraJM,
                                    vreme = pop.tzapoceto,
                                    stnID = pop.stnID,
                                    stanica = pop.Stanice.nazivStanice,
                                    adrStatus = 0
                                });
                
                if (_currentPopis.linije == null)
                {
                    _currentPopis.linije = new BindingList<LinijaPopisa>();
                }
                else
                {
                    _currentPopis.linije.Clear();
                }
                foreach (var art in LinijeBL)
                {
                    _currentPopis.linije.Add(art);
                    // Same address rule as popuniLinijuPopisa; both places must change together to
                    // keep synced and freshly loaded lines consistent.
                    if (art.adresa == art.stdAdresa)
                    {
                        art.adrStatus = (byte)StatusiEnum.ESTATADR.primarna;
                    }
                    else if (art.adresa == art.stdAdresa2)
                    {
                        art.adrStatus = (byte)StatusiEnum.ESTATADR.alternativna;
                    }
                    else
                    {
                        art.adrStatus = (byte)StatusiEnum.ESTATADR.nepoznata;
                    }
                    art.adrStatusString = ((StatusiEnum.ESTATADR)art.adrStatus).ToString();
                }

                return _currentPopis.linije;
            }
            return null;
        }


        /// <summary>
        /// Assigns the selected entry to a station when activate is true, or removes that
        /// assignment when it is false, then rebuilds the station list. Does nothing when sta, the
        /// context or the selection is null.
        /// </summary>
        public void actDeactStanicu(bool activate, StaniceAgregat sta)
        {
            if (sta != null)
            {
                if (model != null && _currentPopis != null)
                {
                    try
                    {
                        Popisi p = _currentPopis.popis;
                        // Reloads the Popisi row and the matching PopisiStanice row so the
                        // existence checks below see database state.
                        model.Entry<Popisi>(p).Reload();

                        PopisiStanice pstn = null;
                        foreach (var pst in p.PopisiStanice)
                        {
                            if (pst.stnID == sta.stnID)
                            {
                                model.Entry(pst).Reload();
                                pstn  = pst;
                                break;
                            }
                        }

                        // Removing an assignment that does not exist throws, and so does adding
                        // one that already exists; both errors are wrapped below.
                        if (!activate)
                        {
                            if (pstn != null)
                            {
                                // The link is removed through the navigation collection and saved
                                // at once.
                                p.PopisiStanice.Remove(pstn);
                                model.SaveChanges();
                            }
                            else
                            {
                                throw new Exception("Tražena stanica ne postoji na listi stanica kojima je dodeljen popis.");
                            }

                        }
                        else
                        {
                            if (pstn == null)
                            {
                                PopisiStanice pstn1 = new PopisiStanice();
                                // A null sta.stnID throws here, and that error is wrapped like the
                                // others.
                                pstn1.stnID = sta.stnID.Value;
                                pstn1.popID = _currentPopis.popis.popID;
                                pstn1.dodeljen = DateTime.Now;

                                p.PopisiStanice.Add(pstn1);
                                model.SaveChanges();
                            }
                            else
                            {
                                throw new Exception("Traženoj stanici je popis već dodeljen.");
                            }
                        }
                        // Runs only after a successful save; any failure skips it and is wrapped
                        // with the original as inner exception.
                        ReloadStanice();
                    }
                    catch (Exception x)
                    {
                        throw new Exception("Došlo je do problema prilikom aktivacije/deaktivacije popisa na stanici. \n\r" + x.Message, x);
                    }
                }
            }
        }

		/// <summary>
		/// Sets the nepAdrese flag on the PopisiStanice row linking the selected entry to the
		/// station. It throws when that row does not exist.
		/// </summary>
		public void postaviNepoznateAdrese(bool dozvoljeno, StaniceAgregat sta)
		{
			if (sta != null)
			{
				if (model != null && _currentPopis != null)
				{
					try
					{
						PopisiStanice pstn = null; var pspop = _currentPopis.popis.popID;var psstnID = sta.stnID;
						// The row is looked up by query rather than through the navigation
						// collection, so it comes straight from the database.
						var lp = from pst in model.PopisiStanice
								 where pst.popID == pspop && pst.stnID == psstnID
								 select pst;

						pstn = lp.FirstOrDefault();
						if (pstn != null)
						{
							pstn.nepAdrese = dozvoljeno;
							model.SaveChanges();
						}
                        else
                        {
                            throw new Exception("Popis nije aktivan na datoj stanici.");
                        }
					}
					catch (Exception x)
					{
						throw new Exception("Došlo je do problema prilikom promene podataka popisa. \n\r" + x.Message, x);
					}
					finally
					{
						// The station list is rebuilt whether or not the update succeeded.
						ReloadStanice();
					}
				}
			}
		}

		#region Dispose i INPC
		protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means the null check and the call use the same set of
            // subscribers.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Makes repeated Dispose calls do nothing.
        /// </summary>
        private bool disposing = false;
        public void Dispose()
        {
            if (!disposing)
            {
                disposing = true;


                // Clearing before dropping the reference notifies bound controls that the list is
                // now empty.
                if (listaPopisa != null)
                {
                    listaPopisa.Clear();
                    listaPopisa = null;
                }

                if (model != null)
                {
                    model.Dispose();
                    model = null;
                }
            }
        }
        #endregion // Dispose
    }
}
