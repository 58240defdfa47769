/*
 * Code-behind for a page that holds a password and a confirmation, exposed as change-notifying
 * properties, and colours the confirmation entry as it is typed. The page is its own binding
 * context, so the markup's bindings read and write Pw and Cpw directly.
 */
namespace SelbeZo;

public partial class test : ContentPage
{
    private string pw;
    private string cpw;

    public test()
    {
        InitializeComponent();
        this.Pw = "";
        this.Cpw = "";
        // Set after both fields are initialised, so bindings start from empty strings rather than
        // null.
        this.BindingContext = this;
    }

    public string Pw
    {
        get => pw;
        set
        {
            // Skipping equal values avoids raising PropertyChanged when nothing changed.
            if (pw != value)
            {
                pw = value;
                OnPropertyChanged(nameof(Pw));
            }
        }
    }

    public string Cpw
    {
        get => cpw;
        set
        {
            if (cpw != value)
            {
                cpw = value;
                OnPropertyChanged(nameof(Cpw));
            }
        }
    }

    private void btnSignUp_Clicked(object sender, EventArgs e)
    {}

    private void btnBack_Clicked(object sender, EventArgs e)
    {}

    private void txtCPw_TextChanged(object sender, TextChangedEventArgs e)
    {
        // With no password, the confirmation is cleared and a hint shown instead of a colour.
        if (string.IsNullOrEmpty(Pw))
        {
            this.txtCPw.BackgroundColor = Colors.White;
            this.txtCPw.Placeholder = "Please Enter Password in Above Field";
            this.txtCPw.Text = "";
        }
        else
        {
            this.txtCPw.Placeholder = string.Empty;
            // Green only on an exact, case-sensitive match, for example "abc" and "abc"; "abc" and
            // "Abc" give red.
            if (this.Pw == this.Cpw)
            {
                this.txtCPw.BackgroundColor = Colors.Green;
            }
            else
            {
                this.txtCPw.BackgroundColor = Colors.Red;
            }
        }
    }
}
