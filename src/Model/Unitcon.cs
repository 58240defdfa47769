/*
 * Pairs two product ids, ProId1 and ProId2, with unit, rate, quantity, availability and stock
 * values.
 */
namespace SelbeZo.Model;

public class UnitCon
{
	public int ProId1 { get; set; }
	public string Unit { get; set; }
	public string Rate { get; set; }   
	public int ProId2 { get; set; }
	public int Available { get; set; }
	public string Availablestr { get; set; }
	public string Qty { get; set; }
	public decimal Stock { get; set; }
}
