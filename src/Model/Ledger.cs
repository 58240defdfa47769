/*
 * One ledger row. Value and Bal are decimals, while Date stays text.
 */
namespace SelbeZo.Model;

public class Ledger
{
    public string Date { get; set; }   
    public string Refid { get; set; }
    public decimal Value { get; set; }
    public decimal Bal { get; set; }
    public string Narr { get; set; }
}
