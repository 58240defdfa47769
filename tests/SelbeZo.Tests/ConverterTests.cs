/*
 * Checks the app's value converters one at a time with the invariant culture: returnable codes
 * become labels, site status becomes a colour and a word, text values become a colour, and
 * booleans become colours and back. The cases pin down which value types each converter accepts,
 * since a near match such as the string "1" or the decimal 1 falls to the fallback result.
 */
using System.Globalization;
using SelbeZo.Converters;
using Xunit;

namespace SelbeZo.Tests;

public class ConverterTests
{
    /// <summary>
    /// Passes typeof(object) as the target and a null parameter, so each result rests on the value
    /// alone.
    /// </summary>
    static object Convert(IValueConverter converter, object value) =>
        converter.Convert(value, typeof(object), null, CultureInfo.InvariantCulture);

    /// <summary>
    /// Only int codes get a label; an unknown int such as 7 gives an empty string, while the string
    /// "1" gives "Invalid".
    /// </summary>
    [Theory]
    [InlineData(1, "Returnable (25%)")]
    [InlineData(2, "Exchangable")]
    [InlineData(0, "Non-Returnable")]
    [InlineData(7, "")]
    [InlineData("1", "Invalid")]
    public void ReturnableCodeBecomesItsLabel(object code, string label) =>
        Assert.Equal(label, Convert(new ReturnToValueConverter(), code));

    /// <summary>
    /// Only the int 1 counts as active; null and the string "1" both give red and "Completed".
    /// </summary>
    [Fact]
    public void OnlyAnActiveSiteIsGreenAndActive()
    {
        Assert.Equal(Colors.Green, Convert(new SiteColorConverter(), 1));
        Assert.Equal(Colors.Red, Convert(new SiteColorConverter(), 0));
        Assert.Equal(Colors.Red, Convert(new SiteColorConverter(), null));
        Assert.Equal("Active", Convert(new SiteStatusConverter(), 1));
        Assert.Equal("Completed", Convert(new SiteStatusConverter(), 0));
        Assert.Equal("Completed", Convert(new SiteStatusConverter(), "1"));
    }

    /// <summary>
    /// Green only for the string "1"; the decimal 1 gives red.
    /// </summary>
    [Fact]
    public void ValueColourComparesText()
    {
        Assert.Equal(Colors.Green, Convert(new ValueToColorConverter(), "1"));
        Assert.Equal(Colors.Red, Convert(new ValueToColorConverter(), "2"));
        Assert.Equal(Colors.Red, Convert(new ValueToColorConverter(), 1m));
    }

    /// <summary>
    /// Anything but true, even the string "yes", gives the light red; ConvertBack turns each
    /// converter's green back into true.
    /// </summary>
    [Fact]
    public void BoolColoursAndTheirWayBack()
    {
        Assert.Equal(Color.FromArgb("#e6fce8"), Convert(new BoolToColorConverter(), true));
        Assert.Equal(Color.FromArgb("#fce6e6"), Convert(new BoolToColorConverter(), false));
        Assert.Equal(Color.FromArgb("#fce6e6"), Convert(new BoolToColorConverter(), "yes"));
        Assert.Equal(Colors.Green, Convert(new BoolToColorConverterDark(), true));
        Assert.Equal(Colors.Red, Convert(new BoolToColorConverterDark(), 3));
        Assert.Equal(true, new BoolToColorConverterDark().ConvertBack(Colors.Green, typeof(bool), null, CultureInfo.InvariantCulture));
        Assert.Equal(true, new BoolToColorConverter().ConvertBack(Color.FromArgb("#e6fce8"), typeof(bool), null, CultureInfo.InvariantCulture));
    }
}
