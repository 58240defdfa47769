namespace SelbeZo;

/// <summary>
/// The page that the dashboard opens for customers: it shows an AddSite with the shared hub.
/// </summary>
public class AddSitePage : ContentPage
{
    public AddSitePage(SignalRHub signalRHub)
    {
        Title = "Add Customer";
        var addSite = new AddSite { _signalRHub = signalRHub };
        Content = addSite;
        addSite.PageLoad();
    }
}
