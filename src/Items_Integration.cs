/*
 * Plain data holder for one item row with unit, cross-reference, vendor, country, shelf and
 * manufacturer fields and no behavior of its own.
 */
namespace SolviTec
{
    public class Items_Integration
    {
        public string No_ { get; set; }
        public string Description { get; set; }
        public string Base_Unit_of_Measure { get; set; }
        public string Unit_of_Measure { get; set; }
        public string Cross_Reference_No_ { get; set; }
        public decimal Order_Multiple { get; set; }
        public string Vendor_No_ { get; set; }
        public string Name { get; set; }
        public string Country_Region_Code { get; set; }
        public string Country_Name { get; set; }
        public string Shelf_No_ { get; set; }
        public string Shelf_No__2 { get; set; }
        public string Manufacturer_Code { get; set; }
        public string Manufacturer_Description { get; set; }
        public decimal Net_Weight { get; set; }
        /// <summary>
        /// Unlike Order_Multiple and Net_Weight, this quantity is nullable, so readers must handle
        /// a missing value.
        /// </summary>
        public decimal? Qty__per_Unit_of_Measure { get; set; }
    }
}
