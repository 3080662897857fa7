/*
 * Data holder with the vNAV_PrijemHederi fields except the vendor shipment number, plus a start
 * time, an optional completion time and a status id and text.
 */
using System;

namespace SolviTec
{
    public class vNAV_PrijemiStatusi
    {
        public Int32 prID { get; set; }
        public String No_ { get; set; }
        public String Buy_from_Vendor_Name { get; set; }
        public String Buy_from_Vendor_No_ { get; set; }
        public DateTime? Posting_Date { get; set; }
        public String Vendor_Posting_Group { get; set; }
        public DateTime Time_Started { get; set; }
        public DateTime? Time_Complete { get; set; }
        public Byte Status_ID { get; set; }
        public String status { get; set; }
    }
}
