using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Color = Microsoft.Maui.Graphics.Color;
using Grid = Microsoft.Maui.Controls.Grid;

namespace SelbeZo;

public partial class SaleBill : ContentPage
{
	private sealed partial class bn
    {

    }
}
