using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace SelbeZo;

public partial class SaleBill : ContentPage
{
    private sealed partial class BillHelper
    {
    }
}
