/*
 * Detects changes in four kinds of data by polling stored procedures, and raises gotChanges when
 * any polled kind has changed. Each round first records the current maximum row versions and row
 * counts through updateMaxVersions. It then asks a change procedure for each kind for the IDs
 * changed above the previous round's version and for a current row count. A kind is flagged when
 * IDs come back or when its count differs from the stored one, and the flags and IDs reach
 * subscribers in a PopisChangeArgs. The stored versions and counts move forward only when
 * subscribers leave ChangesProcessed true; otherwise they are put back, so the next round reports
 * the same changes again.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Linq.Expressions;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Validation;
using System.Data.Entity.Infrastructure;
using SolviTec.DataFactories;

namespace SolviTec.Popis
{
    public class PopisChangePoller:DataChangePoller
    {
        /// <summary>
        /// Bit flags, one per polled kind, combined with |. A round that finds popisi and
        /// popisilinije changed yields 0x01 | 0x04 = 0x05.
        /// </summary>
        [Flags]
        public enum CHANGED_ENTITY:byte { none=0x0,popisi = 0x01,popisistanice=0x02,popisilinije=0x04,stanice=0x08 }
        /// <summary>
        /// Each switch chooses whether its kind is passed to the procedures and queried in
        /// runPolls, and which outputs updateMaxVersions stores.
        /// </summary>
        public bool pollPopisi { get; set; }
        public bool pollPopisiStanice { get; set; }
        public bool pollLinijePopisa { get; set; }
        public bool pollStanice { get; set; }
        /// <summary>
        /// Latest IDs from the change procedures. A kind whose procedure returned no rows gets null
        /// here, and a kind that is not polled keeps whatever it held before.
        /// </summary>
        public int[] popIDs { get; set; }
        public int[] stnIDs { get; set; }
        public int[] popaIDs { get; set; }
        public PopStanID[] popstIDs { get; set; }
        /// <summary>
        /// Row-version thresholds taken from the last updateMaxVersions call, kept as the raw bytes
        /// of the SQL timestamp outputs. They are null until the first call.
        /// </summary>
        private byte[] Pversion{ get; set; }
        private byte[] PSversion { get; set; }
        private byte[] PLversion { get; set; }
        private byte[] STversion { get; set; }
        /// <summary>
        /// Row counts from the same call, compared in runPolls with the count that each change
        /// procedure returns.
        /// </summary>
        private int? Plinecount { get; set; }
        private int? PSlinecount { get; set; }
        private int? PLlinecount { get; set; }
        private int? STlinecount { get; set; }
        /// <summary>
        /// Result of the latest round. It is reset to none at the start of each round and again
        /// when a round throws.
        /// </summary>
        public CHANGED_ENTITY changeFlags = CHANGED_ENTITY.none;
        /// <summary>
        /// Key pair for a changed row of the popisistanice kind. ucitajIDoveIzmenjPS sets both
        /// fields on every row it reads.
        /// </summary>
        public struct PopStanID
        {
            public int? popID;
            public short? stnID;
        }
        /// <summary>
        /// Connection factory shared by all queries. It is created lazily and replaced by
        /// reloadKonfak.
        /// </summary>
        private MSWSQLConnectionFactory konfak=null;
        public event EventHandler<PopisChangeArgs> gotChanges;
        /// <summary>
        /// The interval goes both to the base constructor and to Interval.
        /// </summary>
        public PopisChangePoller(bool pollpopisi, bool pollpopisistanice, bool polllinijepopisa, bool pollstanice, int interval):base(interval)
        {
            pollPopisi = pollpopisi;
            pollPopisiStanice = pollpopisistanice;
            pollLinijePopisa = polllinijepopisa;
            pollStanice = pollstanice;
            Interval = interval;
        }
        private void reloadKonfak()
        {
            // The first call only creates the factory. Later calls replace it once cycle_count
            // exceeds 100: at 101 the old factory is disposed, a new one is created and the
            // counter goes back to 0.
            if (konfak == null) { konfak=new MSWSQLConnectionFactory(); return; }
            if (cycle_count > 100) { cycle_count = 0; konfak.Dispose(); konfak = new MSWSQLConnectionFactory(); return; }
        }
        public override void startPolling()
        {
            // Records the current versions before polling begins, so the first round compares
            // against real thresholds rather than null. If this query throws, the exception
            // escapes and base polling is not started.
            updateMaxVersions();
            base.startPolling();
        }
        public void updateMaxVersions()
        {
            try
            {
                reloadKonfak();
                using (SqlConnection conn = konfak.createConnection())
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand())
                    {
                        // One procedure returns all four maxima. The four bool inputs tell it
                        // which kinds are wanted, and eight outputs carry one timestamp and one
                        // int count per kind.
                        comm.CommandText = "SELVARO_P_S_PopPopsPoplStn_getMaxV";
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Connection = conn;
                        comm.CommandTimeout = Preferences.SQLCommandTimeout;
                        SqlParameter vpoll = new SqlParameter("pollPopisi", pollPopisi);
                        SqlParameter vpollPS = new SqlParameter("pollPopisiStanice", pollPopisiStanice);
                        SqlParameter vpollPL = new SqlParameter("pollLinijePopisa", pollLinijePopisa);
                        SqlParameter vpollST = new SqlParameter("pollStanice", pollStanice);
                        SqlParameter vrezp = new SqlParameter("vPopisi", SqlDbType.Timestamp);
                        SqlParameter vrezps = new SqlParameter("vPopisiStanice", SqlDbType.Timestamp);
                        SqlParameter vrezpl = new SqlParameter("vLinijePopisa", SqlDbType.Timestamp);
                        SqlParameter vreza = new SqlParameter("vStanice", SqlDbType.Timestamp);
                        SqlParameter vlcp = new SqlParameter("lcPopisi", SqlDbType.Int);
                        SqlParameter vlcps = new SqlParameter("lcPopisiStanice", SqlDbType.Int);
                        SqlParameter vlcpl = new SqlParameter("lcLinijePopisa", SqlDbType.Int);
                        SqlParameter vlca = new SqlParameter("lcStanice", SqlDbType.Int);

                        vrezp.Direction = ParameterDirection.Output;
                        vrezps.Direction = ParameterDirection.Output;
                        vrezpl.Direction = ParameterDirection.Output;
                        vreza.Direction = ParameterDirection.Output;
                        vlcp.Direction = ParameterDirection.Output;
                        vlcps.Direction = ParameterDirection.Output;
                        vlcpl.Direction = ParameterDirection.Output;
                        vlca.Direction = ParameterDirection.Output;
                        comm.Parameters.AddRange(new SqlParameter[] {vpoll,vpollPS,vpollPL,vpollST, vrezp, vrezps, vrezpl,vreza,vlcp,vlcps,vlcpl,vlca });

                        comm.ExecuteNonQuery();
                        // Only polled kinds are stored. Outputs for unpolled kinds are ignored,
                        // and their old thresholds and counts remain.
                        if (pollPopisi) { Pversion = (byte[])vrezp.Value;Plinecount=(int)vlcp.Value; }
                        if (pollPopisiStanice) { PSversion=(byte[])vrezps.Value;PSlinecount=(int)vlcps.Value; }
                        if (pollLinijePopisa) { PLversion = (byte[])vrezpl.Value; PLlinecount = (int)vlcpl.Value; }
                        if (pollStanice) { STversion = (byte[])vreza.Value;STlinecount=(int)vlca.Value; }
                    }
                    conn.Close(); 
                }
                
            }
            catch (Exception e) { throw new Exception("Došlo je do greške prilikom provere max verzija dokumenata. \n\r" + e.Message, e); }
        }
        /// <summary>
        /// Runs the named change procedure with the given version threshold. It returns the int IDs
        /// from column 0 of the first result set, and reads the count from the first column of the
        /// second result set.
        /// </summary>
        protected int[] ucitajIDoveIzmenjenih(string procedura,byte[] pragVerzije,out int linecount)
        {
            int[] ids = null;
            linecount = 0;
            try
            {
                reloadKonfak();
                using (SqlConnection conn = konfak.createConnection())
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand())
                    {
                        comm.CommandText = procedura;
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Connection = conn;
                        comm.CommandTimeout = Preferences.SQLCommandTimeout;
                        SqlParameter vthreshold = new SqlParameter("vthreshold", pragVerzije);
                        comm.Parameters.Add(vthreshold);
                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            // An empty first set leaves ids null rather than an empty array;
                            // runPolls tests for null to decide that no IDs changed.
                            if (reader.HasRows)
                            {
                                List<int> idl = new List<int>();
                                int id_ordinal = 0;
                                while (reader.Read())
                                {
                                    idl.Add(reader.GetInt32(id_ordinal));
                                }
                                ids = idl.ToArray();
                                idl.Clear();
                            }
                            // The count is read from the first row of a second result set, and
                            // NULL maps to 0. When there is no second set, linecount stays 0.
                            if (reader.NextResult()) { reader.Read(); linecount = reader.IsDBNull(0) ? 0 : reader.GetInt32(0); }
                            reader.Close();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception e) { ids = null; throw new Exception("Došlo je do greške prilikom izvršavanja procedure '" + procedura + "' u cilju pribavljanja ID-ova izmenjenih redova. \n\r" + e.Message, e); }
            return ids;
        }
        /// <summary>
        /// Same flow as ucitajIDoveIzmenjenih with a fixed procedure. Each row is read as an int
        /// popID in column 0 and a smallint stnID in column 1, and the method returns null when the
        /// first set is empty.
        /// </summary>
        protected PopStanID[] ucitajIDoveIzmenjPS(byte[] pragVerzije,out int linecount)
        {
            PopStanID[] psids = null;
            linecount=0;
            try
            {
                reloadKonfak();
                using (SqlConnection conn = konfak.createConnection())
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand())
                    {
                        comm.CommandText = "SELVARO_P_S_GetChanged_PopisiStanice";
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Connection = conn;
                        comm.CommandTimeout = Preferences.SQLCommandTimeout;
                        SqlParameter vthreshold = new SqlParameter("vthreshold", pragVerzije);
                        comm.Parameters.Add(vthreshold);
                        using (SqlDataReader reader = comm.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                List<PopStanID> psidl = new List<PopStanID>();
                                int popID_ordinal = 0;
                                int stnID_ordinal = 1;
                                while (reader.Read())
                                {
                                    psidl.Add(new PopStanID() { popID=reader.GetInt32(popID_ordinal),stnID=reader.GetInt16(stnID_ordinal) });
                                }
                                psids = psidl.ToArray();
                                psidl.Clear();
                            }
                            if (reader.NextResult()) { reader.Read(); linecount = reader.IsDBNull(0) ? 0 : reader.GetInt32(0); }
                            reader.Close();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception e) { psids = null; throw new Exception("Došlo je do greške prilikom izvršavanja procedure 'SELVARO_P_S_GetChanged_PopisiStanice' u cilju pribavljanja ID-ova izmenjenih redova. \n\r" + e.Message, e); }
            return psids;
        }
        protected override void runPolls()
        {
            // Each round starts with no flags, so flags never carry over from an earlier round.
            changeFlags = CHANGED_ENTITY.none;
            int pcountchange = 0;
            int pscountchange = 0;
            int plcountchange = 0;
            int stcountchange = 0;
            // The change procedures get the thresholds of the last processed round; the new ones
            // are read before them, so a row changed while subscribers work stays above the new
            // thresholds. A round that is not processed, or fails, puts the old ones back.
            byte[][] prag = { Pversion, PSversion, PLversion, STversion };
            // Indexes 0 to 3 map to popisi, popisistanice, linije and stanice in both arrays, for
            // the change calls and for the restore in finally.
            int?[] prlc = { Plinecount, PSlinecount, PLlinecount, STlinecount };
            // Stays false unless subscribers were notified and left ChangesProcessed true. While
            // it is false, the finally block restores the saved values.
            bool obradjeno = false;

            // The base round runs outside the try, so if it throws, the finally block below does
            // not run. No threshold has changed at that point.
            base.runPolls();
            try
            {
                //provera izmena
                if (pollPopisi || pollPopisiStanice || pollLinijePopisa || pollStanice)
                {
                    // Overwrites the stored versions and counts with the current maxima. prag and
                    // prlc already hold the previous values.
                    updateMaxVersions();
                    reloadKonfak();
                    using (SqlConnection conn = konfak.createConnection())
                    {
                        if (pollPopisi)
                        {
                            popIDs = ucitajIDoveIzmenjenih("SELVARO_P_S_GetChanged_Popisi", prag[0], out pcountchange);
                            // Changed if any IDs exist or the count differs; with no stored count
                            // yet, the comparison is always unequal.
                            if (popIDs != null || pcountchange != prlc[0]) changeFlags |= CHANGED_ENTITY.popisi;
                        }
                        if (pollPopisiStanice)
                        {
                            popstIDs =ucitajIDoveIzmenjPS(prag[1], out pscountchange);
                            // A count change alone flags the kind. For example, a stored count of
                            // 120 and a returned count of 118 with no pairs still set
                            // popisistanice.
                            if (popstIDs != null || pscountchange != prlc[1]) changeFlags |= CHANGED_ENTITY.popisistanice;
                        }
                        if (pollLinijePopisa)
                        {
                            popaIDs = ucitajIDoveIzmenjenih("SELVARO_P_S_GetChanged_PopisiLinijeZadaci", prag[2], out plcountchange);
                            if (popaIDs != null || plcountchange != prlc[2]) changeFlags |= CHANGED_ENTITY.popisilinije;
                        }
                        if (pollStanice)
                        {
                            stnIDs = ucitajIDoveIzmenjenih("SELVARO_P_S_GetChanged_Stanice", prag[3], out stcountchange);
                            if (stnIDs != null || stcountchange != prlc[3]) changeFlags |= CHANGED_ENTITY.stanice;
                        }
                    }
                    // Flags combine; any set bit means at least one kind changed.
                    if (changeFlags != CHANGED_ENTITY.none)
                    {
                        // The counts passed on are the ones returned by the change procedures in
                        // this round, and 0 for kinds that are not polled.
                        PopisChangeArgs eargs = new PopisChangeArgs() { changeFlags = changeFlags, popIDs = popIDs, popaIDs = popaIDs, stnIDs = stnIDs,popstIDs=popstIDs, Plinecount = pcountchange, PLlinecount = plcountchange, PSlinecount = pscountchange, STlinecount = stcountchange };
                        OnGotChanges(eargs);
                        // Read after all handlers have returned. With several handlers, the last
                        // value any of them set decides.
                        obradjeno = eargs.ChangesProcessed;
                    }
                }
            }
            catch (Exception e)
            {
                // Clears the flags so a failed round reports nothing. The finally block still
                // restores the thresholds, because obradjeno is false.
                changeFlags = CHANGED_ENTITY.none;
                throw e;
            }
            finally
            {
                if (!obradjeno)
                {
                    Pversion = prag[0]; PSversion = prag[1]; PLversion = prag[2]; STversion = prag[3];
                    Plinecount = prlc[0]; PSlinecount = prlc[1]; PLlinecount = prlc[2]; STlinecount = prlc[3];
                }
            }
        }
        /// <summary>
        /// Thresholds advance only after subscribers report the changes processed; with no
        /// subscriber ChangesProcessed stays true and they advance at once, so those changes are
        /// dropped.
        /// </summary>
        private void OnGotChanges(PopisChangeArgs eargs)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null invocation.
            EventHandler<PopisChangeArgs> hp = gotChanges;
            if (hp != null) 
            { hp(this, eargs); }
        }
        public override void Dispose()
        {
            base.Dispose();
            // Base cleanup runs first. The factory is null if no query ever ran, hence the
            // null-conditional call.
            konfak?.Dispose();
        }
    }
}
