/*
 * Gives the page a parameterless constructor that loads its declared controls.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace SelbeZo;

public partial class SaleBill : ContentPage
{
	public SaleBill()
	{
		InitializeComponent();
	}
}
