/*
 * Carries a bill header: date, mobile number, account, coupon, amounts, discount, freight, scheme
 * and site. Every field, the amounts included, is a string, so callers must parse values before
 * doing arithmetic.
 */
namespace SelbeZo.Model
{
    public class BillDetail
    {
        public string Date { get; set; }
        public string Mob { get; set; }
        public string AccTyp { get; set; }
        public string AccName { get; set; }
        public string Coupon { get; set; }     
        public string TotAmt { get; set; }
        public string NetAmt { get; set; }
        public string Totdis { get; set; }
        public string Freight { get; set; }
        public string Scheme { get; set; }
        public string Siteid { get; set; }
        public string Sitename { get; set; }
    }
}
