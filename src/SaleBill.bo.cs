using Microsoft.AspNetCore.SignalR.Client;
using System.Text.Json;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Controls;

namespace SelbeZo;

public partial class SaleBill : ContentPage
{
    private sealed partial class bo
    {
    }
}
