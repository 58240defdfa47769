/*
 * Summary of one order: id, site name, decimal amount, status text and four string fields, Tm1 to
 * Tm4.
 */
namespace SelbeZo.Model
{
    public class Orderlist
    {
        public int Orderid { get; set; }
        public string Sitename { get; set; }
        public decimal Amount { get; set; }
        public string Status { get; set; }
        public string Tm1 { get; set; }
        public string Tm2 { get; set; }
        public string Tm3 { get; set; }
        public string Tm4 { get; set; }
    }
}
