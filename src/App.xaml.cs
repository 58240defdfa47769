namespace SelbeZo;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
        // Sign-in is the first page; it pushes SignUp on this navigation stack.
        MainPage = new NavigationPage(new MainPage());
    }
}
