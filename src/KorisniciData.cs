/*
 * Keeps one entity context for users and fills the bindable Lista from it. LoadKorisnici replaces
 * that context and refills Lista sorted by login. The other methods query, add or delete through
 * that same context. A user added with DodajKorisnika reaches the database only after SaveData,
 * while ObrisiKorisnika saves on its own. Dispose releases the context and sets it to null, so the
 * object is not meant to be used afterward.
 */
using SolviTec.DataFactories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SolviTec
{
    public class KorisniciData : IDisposable
    {
        /// <summary>
        /// Shared by every method below; LoadKorisnici swaps it for a new instance.
        /// </summary>
        SELVAROEntities entity;
        public ObservableCollection<Korisnici> Lista { get; set; }

        public KorisniciData()
        {
            entity = ModelFactory.getSELVAROModel();
            Lista = new ObservableCollection<Korisnici>();
        }

        public void LoadKorisnici()
        {
            Lista.Clear();
            // Each load disposes the old context and opens a new one, so later saves and lookups
            // only track users from the latest load.
            entity?.Dispose();
            entity = ModelFactory.getSELVAROModel();
            // Ordered by login, so Lista shows users in that order.
            List<Korisnici> lista = entity.Korisnici.OrderBy(i => i.login).ToList();
            if (lista.Any())
            {
                lista.ForEach(el => Lista.Add(el));
            }
        }

        public Korisnici GetKorisnikByUID(Int32 uID)
        {
            // Returns null when no user in the current context has that uID.
            return entity.Korisnici.FirstOrDefault(i => i.uID == uID);
        }
        public List<KorisniciPrivilegije> LoadDostupnePrivilegije()
        {
            // Returns every KorisniciPrivilegije row from the current context, unfiltered.
            return entity.KorisniciPrivilegije.ToList();
        }
        public void DodajKorisnika(Korisnici korisnik)
        {
            // Only tracks the new user in the context; nothing is written until SaveData is
            // called.
            entity.Korisnici.Add(korisnik);
        }
        public void SaveData()
        {
            entity?.SaveChanges();
        }

        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls
        /// <summary>
        /// disposedValue makes repeated calls dispose the context only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.entity?.Dispose();
                    this.entity = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        public void ObrisiKorisnika(Korisnici kor)
        {
            // Reloads the user by key from this context, so removal works on a tracked entity even
            // when kor was loaded elsewhere.
            kor = entity.Korisnici.Find(kor.uID);
            // Deletion is refused when access-log rows exist; otherwise the user's lock rows are
            // removed first, then the user, and everything is saved in one SaveChanges.
            if (kor.DnevnikPristupaSistemu.Any())
            {
                throw new Exception("Nije dozvoljeno ukloniti korisnika " + kor.login + ", zbog toga što su za njega već zabeležene aktivnosti.");
            }
            if (kor.PorudzbineLocks.Any())
            {
                // ToList copies the locks before removing them, so the navigation collection is
                // not changed while it is being iterated.
                foreach (var item in kor.PorudzbineLocks.ToList())
                {
                    entity.PorudzbineLocks.Remove(item);
                }
            }
            if (kor.PrijemiLocks.Any())
            {
                foreach (var item in kor.PrijemiLocks.ToList())
                {
                    entity.PrijemiLocks.Remove(item);
                }
            }
            entity.Korisnici.Remove(kor);
            entity.SaveChanges();
        }
        #endregion
    }
}
