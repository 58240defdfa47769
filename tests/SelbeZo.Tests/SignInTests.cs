/*
 * Covers signing in from the main page: where a good sign-in lands, what the remember-me box keeps
 * across a restart, the warnings that keep the user on the main page, and that the server's user
 * lookup returns no stored password for a wrong one.
 */
using Xunit;

namespace SelbeZo.Tests;

public class SignInTests : AppTest
{
    [Fact]
    public void SignInLandsOnTheMenuWithTheUsersNameAndRemembersMe()
    {
        Do("type txtMob 9876543210", "type txtPw paint123", "check chkRemember");
        var screen = Do("tap Log In");
        Assert.Contains("== DashBoard", screen);
        Assert.Contains("(in FlyoutBar)", screen);
        Assert.Contains("\"Menu\": Ramesh Patil |", screen);

        // Restart brings the app up again, and the sign-in fields show what was kept.
        screen = Do("restart");
        Assert.Contains("[txtMob: 9876543210]", screen);
        Assert.Contains("[txtPw: paint123]", screen);
        Assert.Contains("[x] chkRemember", screen);
    }

    [Fact]
    public void WithoutRememberMeOnlyTheMobileIsKept()
    {
        Do("type txtMob 9876543210", "type txtPw paint123", "uncheck chkRemember", "tap Log In");
        var screen = Do("restart");
        Assert.Contains("[txtMob: 9876543210]", screen);
        Assert.Contains("[txtPw: ]", screen);
        Assert.Contains("[ ] chkRemember", screen);
    }

    [Fact]
    public async Task AWrongPasswordGetsNoStoredPasswordBack()
    {
        // Talks to the hub directly, outside the app, with a user whose mobile is blank.
        var hub = new SignalRHub { _userId = new Model.UserId { Mob = "" } };
        await hub.InitializeAsync();
        var user = await hub.GetUser("9876543210", "paint12");
        // Stops the connection so it is not left open after the test.
        await hub._hubConnection.StopAsync();
        Assert.Equal("", user.Password);
    }

    [Fact]
    public void SignInOfflineWarnsAndStays()
    {
        var screen = Do("offline", "type txtMob 9876543210", "type txtPw paint123", "tap Log In");
        Assert.Contains("ALERT Warning: SelbeZo.Behaviors.InternetConnectivityException: No internet connection available.", screen);
        Assert.Contains("== MainPage", screen);
    }

    [Theory]
    [InlineData("", "paint123", "ALERT Warning: Please Enter Correct Mobile Number")]
    [InlineData("mobile", "paint123", "ALERT Warning: Please Enter Correct Mobile Number")]
    [InlineData("9876543210", "", "ALERT Warning: Please Enter Mobile Number and Password")]
    [InlineData("9000000001", "paint123", "ALERT Warning: User Not Registered")]
    [InlineData("9876543210", "paint12", "ALERT Warning: Please Enter Correct Password")]
    public void SignInWarnsAndStays(string mobile, string password, string warning)
    {
        // TrimEnd drops the trailing space when a value is empty, so the field is typed with
        // nothing.
        var screen = Do($"type txtMob {mobile}".TrimEnd(), $"type txtPw {password}".TrimEnd(), "tap Log In");
        Assert.Contains(warning, screen);
        Assert.Contains("== MainPage", screen);
    }
}
