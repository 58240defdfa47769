
/*
 * Nests a private sealed class with an empty parameterless constructor inside the SaleBill page.
 */
namespace SelbeZo;

using Microsoft.Maui.Controls;

public partial class SaleBill : ContentPage
{
    private sealed partial class bm
    {
        public bm()
        {
        }
    }
}
