/*
 * Pre-order summary row with an id, date text, site name, mobile number and decimal amount.
 */
namespace SelbeZo.Model
{
    public class Preorderlist
    {
        public int Orderid { get; set; }
        public string Date { get; set; }
        public string Sitename { get; set; }
        public string Mob { get; set; }
        public decimal Amount { get; set; }
    }
}
