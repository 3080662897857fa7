/*
 * Gives access to the database through an Entity Framework context: DbSet properties for the
 * mapped tables and views, and wrapper methods that run stored-procedure function imports. Each
 * wrapper turns its nullable arguments into ObjectParameter objects and passes through the
 * ObjectParameter objects the caller created for output values. It then runs the import through
 * the underlying ObjectContext. The station, user and module auth and deauth methods share
 * parameter names such as stnACTlogID, stkLogID and stmodLogID, so a caller can pass a value read
 * from one call's output to a later call's input.
 */
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System;
using System.Data.Entity.Infrastructure;

namespace SolviTec
{
    /// <summary>
    /// The EF6 database-first context; its model is read from the SELVAROEntities.csdl, .ssdl and
    /// .msl resources named in the connection string.
    /// </summary>
    public partial class SELVAROEntities : DbContext
    {
        /// <summary>
        /// DbContext accepts either a full connection string or a name=... configuration entry
        /// here.
        /// </summary>
        public SELVAROEntities(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Entity Framework calls this only when it builds a model by Code First, which happens
        /// when the connection string carries no model metadata. Throwing here stops a model from
        /// being inferred from the entity classes.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        /// <summary>
        /// The sets are virtual, so a derived class can replace them. Entities queried or added
        /// through a set are tracked by this context until SaveChanges.
        /// </summary>
        public virtual DbSet<Korisnici> Korisnici { get; set; }
        public virtual DbSet<KorisniciPrivilegije> KorisniciPrivilegije { get; set; }
        public virtual DbSet<DnevnikPristupaSistemu> DnevnikPristupaSistemu { get; set; }
        public virtual DbSet<DnevnikAktivacijeStanica> DnevnikAktivacijeStanica { get; set; }
        public virtual DbSet<PorudzbineLocks> PorudzbineLocks { get; set; }
        public virtual DbSet<PrijemiLocks> PrijemiLocks { get; set; }
        public virtual DbSet<PrijemiStanice> PrijemiStanice { get; set; }
        public virtual DbSet<PorudzbineZadaciLinije> PorudzbineZadaciLinije { get; set; }
        public virtual DbSet<PrijemiZadaciLinije> PrijemiZadaciLinije { get; set; }
        public virtual DbSet<Stanice> Stanice { get; set; }
        public virtual DbSet<Popisi> Popisi { get; set; }
        public virtual DbSet<PopisiStanice> PopisiStanice { get; set; }
        public virtual DbSet<PopisiLinijeZadaci> PopisiLinijeZadaci { get; set; }
        public virtual DbSet<Artikli> Artikli { get; set; }
        public virtual DbSet<JediniceMere> JediniceMere { get; set; }
        public virtual DbSet<BarKodovi> BarKodovi { get; set; }
        public virtual DbSet<PorudzbineRazmena> PorudzbineRazmena { get; set; }
        public virtual DbSet<PrijemiRazmena> PrijemiRazmena { get; set; }
        public virtual DbSet<SELVARO_VW_Stanice_Popisi> SELVARO_VW_Stanice_Popisi { get; set; }
        public virtual DbSet<SELVARO_VW_PrijemiDeklaracije> SELVARO_VW_PrijemiDeklaracije { get; set; }

        /// <summary>
        /// The four output parameters must be created by the caller with names that match the
        /// procedure's parameter names, and their Value is filled by the call. A null iDSTN or
        /// sttpID becomes a typed parameter with no value, so the procedure gets NULL. An sttpID of
        /// 1 is sent as 1. The int returned is the affected-row count from ExecuteFunction, not a
        /// station id.
        /// </summary>
        public virtual int AuthStanicu(Nullable<System.Guid> iDSTN, Nullable<byte> sttpID, ObjectParameter stnID, ObjectParameter computerName, ObjectParameter nazivStanice, ObjectParameter stnACTlogID)
        {
            var iDSTNParameter = iDSTN.HasValue ? new ObjectParameter("IDSTN", iDSTN) : new ObjectParameter("IDSTN", typeof(System.Guid));
            var sttpIDParameter = sttpID.HasValue ? new ObjectParameter("sttpID", sttpID) : new ObjectParameter("sttpID", typeof(byte));
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("AuthStanicu", iDSTNParameter, sttpIDParameter, stnID, computerName, nazivStanice, stnACTlogID);
        }

        /// <summary>
        /// This is an input-only call: a null argument is sent as a typed parameter with no value.
        /// The caller gets only the row count back.
        /// </summary>
        public virtual int StationNameChange(Nullable<short> stnID, string computerName, string nazivStanice)
        {
            var stnIDParameter = stnID.HasValue ? new ObjectParameter("stnID", stnID) : new ObjectParameter("stnID", typeof(short));
            var computerNameParameter = computerName != null ? new ObjectParameter("computerName", computerName) : new ObjectParameter("computerName", typeof(string));
            var nazivStaniceParameter = nazivStanice != null ? new ObjectParameter("nazivStanice", nazivStanice) : new ObjectParameter("nazivStanice", typeof(string));
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("StationNameChange", stnIDParameter, computerNameParameter, nazivStaniceParameter);
        }

        /// <summary>
        /// logoutOK is an output that the caller creates and reads afterwards. The stnID and
        /// stnACTlogID inputs match the names of outputs of AuthStanicu.
        /// </summary>
        public virtual int DeauthStanicu(Nullable<short> stnID, Nullable<int> stnACTlogID, ObjectParameter logoutOK)
        {
            var stnIDParameter = stnID.HasValue ? new ObjectParameter("stnID", stnID) : new ObjectParameter("stnID", typeof(short));
            var stnACTlogIDParameter = stnACTlogID.HasValue ? new ObjectParameter("stnACTlogID", stnACTlogID) : new ObjectParameter("stnACTlogID", typeof(int));
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("DeauthStanicu", stnIDParameter, stnACTlogIDParameter, logoutOK);
        }

        /// <summary>
        /// Here stnID is only an output, unlike in StationNameChange and DeauthStanicu. The caller
        /// reads it from stnID.Value after the call.
        /// </summary>
        public virtual int ZavediNovuStanicu(Nullable<System.Guid> iDSTN, string computerName, string nazivStanice, Nullable<byte> sttpID, ObjectParameter stnID)
        {
            var iDSTNParameter = iDSTN.HasValue ? new ObjectParameter("IDSTN", iDSTN) : new ObjectParameter("IDSTN", typeof(System.Guid));
            var computerNameParameter = computerName != null ? new ObjectParameter("computerName", computerName) : new ObjectParameter("computerName", typeof(string));
            var nazivStaniceParameter = nazivStanice != null ? new ObjectParameter("nazivStanice", nazivStanice) : new ObjectParameter("nazivStanice", typeof(string));
            var sttpIDParameter = sttpID.HasValue ? new ObjectParameter("sttpID", sttpID) : new ObjectParameter("sttpID", typeof(byte));
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("ZavediNovuStanicu", iDSTNParameter, computerNameParameter, nazivStaniceParameter, sttpIDParameter, stnID);
        }

        /// <summary>
        /// login and phash are passed through unchanged, and this method computes nothing from
        /// them. uID, ime and stkLogID are filled by the call. The stnACTlogID input has the same
        /// name as an AuthStanicu output.
        /// </summary>
        public virtual int AuthUser(string login, string phash, Nullable<byte> privID, Nullable<int> stnACTlogID, ObjectParameter uID, ObjectParameter ime, ObjectParameter stkLogID)
        {
            var loginParameter = login != null ? new ObjectParameter("login", login) : new ObjectParameter("login", typeof(string));
            var phashParameter = phash != null ? new ObjectParameter("phash", phash) : new ObjectParameter("phash", typeof(string));
            var privIDParameter = privID.HasValue ? new ObjectParameter("privID", privID) : new ObjectParameter("privID", typeof(byte));
            var stnACTlogIDParameter = stnACTlogID.HasValue ? new ObjectParameter("stnACTlogID", stnACTlogID) : new ObjectParameter("stnACTlogID", typeof(int));
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("AuthUser", loginParameter, phashParameter, privIDParameter, stnACTlogIDParameter, uID, ime, stkLogID);
        }

        /// <summary>
        /// The three inputs match, by name, outputs of AuthUser and AuthStanicu. A missing input is
        /// sent as NULL, and the procedure's answer appears in logoutOK.Value.
        /// </summary>
        public virtual int DeauthUser(Nullable<short> uID, Nullable<int> stkLogID, Nullable<int> stnACTlogID, ObjectParameter logoutOK)
        {
            var uIDParameter = uID.HasValue ? new ObjectParameter("uID", uID) : new ObjectParameter("uID", typeof(short));
            var stkLogIDParameter = stkLogID.HasValue ? new ObjectParameter("stkLogID", stkLogID) : new ObjectParameter("stkLogID", typeof(int));
            var stnACTlogIDParameter = stnACTlogID.HasValue ? new ObjectParameter("stnACTlogID", stnACTlogID) : new ObjectParameter("stnACTlogID", typeof(int));
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("DeauthUser", uIDParameter, stkLogIDParameter, stnACTlogIDParameter, logoutOK);
        }

        /// <summary>
        /// The stmodLogID output matches by name the first input of DeauthModul. The stkLogID input
        /// matches an output of AuthUser.
        /// </summary>
        public virtual int AuthModul(Nullable<int> stkLogID, Nullable<short> tmTipID, ObjectParameter stmodLogID)
        {
            var stkLogIDParameter = stkLogID.HasValue ? new ObjectParameter("stkLogID", stkLogID) : new ObjectParameter("stkLogID", typeof(int));
            var tmTipIDParameter = tmTipID.HasValue ? new ObjectParameter("tmTipID", tmTipID) : new ObjectParameter("tmTipID", typeof(short));
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("AuthModul", stkLogIDParameter, tmTipIDParameter, stmodLogID);
        }

        public virtual int DeauthModul(Nullable<int> stmodLogID, Nullable<int> stkLogID, Nullable<short> tmTipID, ObjectParameter logoutOK)
        {
            var stmodLogIDParameter = stmodLogID.HasValue ? new ObjectParameter("stmodLogID", stmodLogID) : new ObjectParameter("stmodLogID", typeof(int));
            var stkLogIDParameter = stkLogID.HasValue ? new ObjectParameter("stkLogID", stkLogID) : new ObjectParameter("stkLogID", typeof(int));
            var tmTipIDParameter = tmTipID.HasValue ? new ObjectParameter("tmTipID", tmTipID) : new ObjectParameter("tmTipID", typeof(short));
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("DeauthModul", stmodLogIDParameter, stkLogIDParameter, tmTipIDParameter, logoutOK);
        }

        /// <summary>
        /// This call takes a single input and has no outputs; a null popID reaches the procedure as
        /// NULL.
        /// </summary>
        public virtual int SELVARO_P_S_ZakljuciPopis_NAV(Nullable<int> popID)
        {
            var popIDParameter = popID.HasValue ? new ObjectParameter("popID", popID) : new ObjectParameter("popID", typeof(int));
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("SELVARO_P_S_ZakljuciPopis_NAV", popIDParameter);
        }

        /// <summary>
        /// Unlike the other wrappers, this one uses the generic ExecuteFunction, which maps each
        /// result row onto SELVARO_P_GetDeklaracijaByArtID_Result. The returned ObjectResult can be
        /// enumerated only once.
        /// </summary>
        public virtual ObjectResult<SELVARO_P_GetDeklaracijaByArtID_Result> SELVARO_P_GetDeklaracijaByArtID(Nullable<int> artID, Nullable<short> kodJID)
        {
            var artIDParameter = artID.HasValue ? new ObjectParameter("artID", artID) : new ObjectParameter("artID", typeof(int));
            var kodJIDParameter = kodJID.HasValue ? new ObjectParameter("kodJID", kodJID) : new ObjectParameter("kodJID", typeof(short));
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<SELVARO_P_GetDeklaracijaByArtID_Result>("SELVARO_P_GetDeklaracijaByArtID", artIDParameter, kodJIDParameter);
        }
    }
}
