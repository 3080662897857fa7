/*
 * Data holder for one header row: id, number, buy-from vendor name and number, vendor shipment
 * number, optional posting date and posting group.
 */
using System;

namespace SolviTec
{
    public class vNAV_PrijemHederi
    {
        public Int32 prID { get; set; }
        public String No_ { get; set; }
        public String Buy_from_Vendor_Name { get; set; }
        public String Buy_from_Vendor_No_ { get; set; }
        public String Vendor_Shipment_No_ { get; set; }
        public DateTime? Posting_Date { get; set; }
        public String Vendor_Posting_Group { get; set; }
    }
}
