/*
 * Data holder for one header row: id, number, sell-to and ship-to names, addresses, city and post
 * code, posting group and two optional dates.
 */
using System;

namespace SolviTec
{
    public class vNAV_PorudzbineHederi
    {
        /// <summary>
        /// Has the same name as pID in vNAV_PorudzbineLinije and vNAV_PorudzbineStatusi.
        /// </summary>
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
    }
}
