/*
 * Holds a subset of SaleBillItem's fields, plus an integer srno, as plain properties. Setting them
 * raises no events and recalculates nothing, so values must already be computed.
 */
namespace SelbeZo.Model
{
    public class SaleBillItem2
    {
        public bool Tintable { get; set; }
        public int srno { get; set; }
        public string Id { get; set; }    
        public string Item { get; set; }
        public string Color { get; set; }
        public string ColorCharge { get; set; }
        public string Quantity { get; set; }
        public string Pack { get; set; }
        public string MRP { get; set; }
        public string Discount{ get; set; }
        public string ExRate { get; set; }
        public string Rate { get; set; }
        public string Amount { get; set; }
    }

}
