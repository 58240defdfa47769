/*
 * Tests the sign-up page: a complete form saves the user on the server and returns to sign-in, a
 * taken mobile shows the server's message and saves nothing, back leads to a sign-in that works,
 * and the form warns field by field in a fixed order until it is complete.
 */
using Xunit;

namespace SelbeZo.Tests;

public class SignUpTests : AppTest
{
    [Fact]
    public void SignUpRegistersTheUserAndReturnsToSignIn()
    {
        var screen = Do("tap btnSignUp");
        // Nagpur appearing shows the district list is loaded when the page opens.
        Assert.Contains("Nagpur", screen);
        Do("type txtName Vijay More", "type txtMob 9811111111", "type txtPw secret1", "type txtCPw secret1",
           "check plumberRadioButton", "pick pkDis Pune");
        screen = Do("tap btnSignUp");
        Assert.Contains("ALERT Done!: Registered Successfully", screen);
        Assert.Contains("== MainPage", screen);
        var user = Store.Users.Single(u => u.Mob == "9811111111");
        // The plumber choice is saved as type Plumber with id 2.
        Assert.Equal(("Vijay More", "secret1", "Plumber", 2, "Pune"), (user.UserName, user.Password, user.UserType, user.UserTypId, user.District));
    }

    [Fact]
    public void ATakenMobileShowsTheServersMessage()
    {
        Do("tap btnSignUp", "type txtName Ramesh", "type txtMob 9876543210", "type txtPw secret1", "type txtCPw secret1",
           "check painterRadioButton", "pick pkDis Nagpur");
        var screen = Do("tap btnSignUp");
        Assert.Contains("ALERT Error on Server!: Mobile Number 9876543210 is Already Registered", screen);
        Assert.Contains("== SignUp", screen);
        // The user count stays at three, so nothing was added.
        Assert.Equal(3, Store.Users.Count);
    }

    [Fact]
    public void BackFromSignUpLeadsToASignInThatWorks()
    {
        Do("tap btnSignUp", "tap btnBack");
        Assert.Contains("== MainPage", Do("yes"));
        Assert.Contains("FlyoutBar", SignIn());
    }

    [Fact]
    public void SignUpWarnsUntilTheFormIsComplete()
    {
        Do("tap btnSignUp");
        // Confirming before a password is entered warns at once.
        Assert.Contains("ALERT Warning: Please Enter Password in Above Field", Do("type txtCPw x"));
        Assert.Contains("ALERT Warning: Please Enter Password.", Do("tap btnSignUp"));

        Do("type txtPw secret1", "type txtCPw secret2");
        Assert.Contains("background=#FCE6E6", Do("look txtCPw"));
        // Checks run password, mobile, name, profession, district, then the match, so each field
        // is filled only after its own warning.
        Assert.Contains("ALERT Warning: Please Enter Your Mobile Number.", Do("tap btnSignUp"));
        Do("type txtMob 9811111111");
        Assert.Contains("ALERT Warning: Please Enter Your Name.", Do("tap btnSignUp"));
        Do("type txtName Vijay More");
        Assert.Contains("ALERT Warning: Please Select Your Profession.", Do("tap btnSignUp"));
        Do("check painterRadioButton");
        Assert.Contains("ALERT Warning: Please Choose Your District.", Do("tap btnSignUp"));
        Do("pick pkDis Nagpur");
        var screen = Do("tap btnSignUp");
        Assert.Contains("ALERT Warning: Both Password are Not Matched.", screen);
        // A mismatch clears the confirm field.
        Assert.Contains("[txtCPw: ]", screen);

        Do("type txtCPw secret1");
        // Matching passwords give the confirm field a different background from the mismatch one.
        Assert.Contains("background=#E6FCE8", Do("look txtCPw"));
        Assert.Equal(3, Store.Users.Count);
    }
}
