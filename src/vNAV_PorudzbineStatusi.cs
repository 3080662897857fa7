/*
 * Data holder with every vNAV_PorudzbineHederi field, plus a start time, an optional completion
 * time and a status id and text.
 */
using System;

namespace SolviTec
{
    public class vNAV_PorudzbineStatusi
    {
        public Int32 pID { get; set; }
        public String No_ { get; set; }
        public String Sell_to_Name { get; set; }
        public String Sell_to_Customer_No_ { get; set; }
        public String Ship_to_Name { get; set; }
        public String Ship_to_Address { get; set; }
        public String Ship_to_Name_2 { get; set; }
        public String Ship_to_Address_2 { get; set; }
        public String Ship_to_City { get; set; }
        public String Ship_to_Post_Code { get; set; }
        public DateTime? Posting_Date { get; set; }
        public String Customer_Posting_Group { get; set; }
        public DateTime? T_Delivery_Period { get; set; }
        public DateTime Time_Started { get; set; }
        public DateTime? Time_Complete { get; set; }
        /// <summary>
        /// Spelled Status_ID here but StatusID in vNAV_PorudzbineLinije, so mapping code must use
        /// each name exactly as written.
        /// </summary>
        public Byte Status_ID { get; set; }
        public String status { get; set; }
    }
}
