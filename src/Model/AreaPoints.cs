/*
 * Holds one geographic point as latitude and longitude doubles.
 */
namespace SelbeZo.Model;

public class AreaPoints
{
	public double Lat { get; set; }
	public double Long { get; set; }
}
