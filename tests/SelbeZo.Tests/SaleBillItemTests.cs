/*
 * Unit tests for the SaleBillItem line on its own, with no app or server: how setting its text
 * properties recomputes rate, amount, discounted rate and amount and the MRP discount, and how Run
 * and the static AmountChanged event gate that work.
 */
using SelbeZo.Model;
using Xunit;

namespace SelbeZo.Tests;

public class SaleBillItemTests
{
    /// <summary>
    /// Builds a line with blank text fields and Run already set, so each setter recalculates.
    /// </summary>
    static SaleBillItem Line() => new SaleBillItem { Color = "", ColorCharge = "", Quantity = "", Rate = "", Run = true };

    [Fact]
    public void ColourChargeIsAddedToTheRateAndPricesTheLine()
    {
        var line = Line();
        line.ExRate = "100";
        line.Quantity = "2";
        line.Color = "Sky Blue";
        Assert.Equal("", line.Amount);      // a colour with no charge yet blanks the amount

        line.ColorCharge = "12.5";
        // Rate is the ex-rate plus the charge: 100 + 12.5 = 112.50, and 2 × 112.50 = 225.00.
        Assert.Equal("112.50", line.Rate);
        Assert.Equal("225.00", line.Amount);
    }

    [Fact]
    public void WithoutAColourTheChargeFallsBackToZero()
    {
        var line = Line();
        line.ColorCharge = "30";
        // The charge falls back to "0" because Color is blank.
        Assert.Equal("0", line.ColorCharge);
    }

    [Fact]
    public void EmptyQuantityOrRateBlanksAmountAndAmount2()
    {
        var line = Line();
        line.Rate = "200";
        line.Quantity = "3";
        Assert.Equal("600.00", line.Amount);

        line.Quantity = "";
        Assert.Equal("", line.Amount);
        Assert.Equal("", line.Amount2);

        line.Quantity = "3";
        line.Rate = "";
        Assert.Equal("", line.Amount);
    }

    [Fact]
    public void DiscountPercentGivesRate2AndAmount2()
    {
        var line = Line();
        line.Rate = "200";
        line.Disper = "10";
        line.Quantity = "3";
        // A 10 percent discount on 200 gives Rate2 180.00 and Disperval 20.00; 3 × 180 = 540.00.
        Assert.Equal("180.00", line.Rate2);
        Assert.Equal("20.00", line.Disperval);
        Assert.Equal("540.00", line.Amount2);

        line.Disper = "0";
        // With no discount Rate2 keeps the rate text as typed, unformatted.
        Assert.Equal("200", line.Rate2);
        Assert.Equal("0.00", line.Disperval);
        Assert.Equal("600.00", line.Amount2);

        line.Disper = "10";
        line.Rate = "300";                                                 // the discount follows a new rate
        Assert.Equal(("270.00", "30.00", "810.00"), (line.Rate2, line.Disperval, line.Amount2));
    }

    [Fact]
    public void RateFromMrpDiscountAndBack()
    {
        var line = Line();
        line.MRP = "250";
        line.Discount = "8";
        // Discount is a percentage of MRP: 250 less 8 percent is 230.00.
        line.UpdateRatefromDis();
        Assert.Equal("230.00", line.Rate);

        line.Rate = "200";
        line.UpdateDis();
        // Going back, a rate of 200 on an MRP of 250 is 50 off, which is 20 percent.
        Assert.Equal("20.00", line.Discount);

        line.MRP = "0";
        // An MRP of zero yields zeros in both directions instead of failing.
        line.UpdateRatefromDis();
        Assert.Equal("0.00", line.Rate);
        line.UpdateDis();
        Assert.Equal("0.00", line.Discount);
    }

    [Fact]
    public void UnparsableTextCountsAsZero()
    {
        var line = Line();
        line.Rate = "50";
        line.Quantity = "two";
        // Non-numeric quantity is read as 0, giving 0.00 rather than a blank.
        Assert.Equal("0.00", line.Amount);
    }

    [Fact]
    public void NothingIsRecalculatedUntilRunIsSet()
    {
        int changes = 0;
        Action count = () => changes++;
        // AmountChanged is static, so the handler is removed in finally to keep it from counting
        // changes in other tests.
        SaleBillItem.AmountChanged += count;
        try
        {
            var line = new SaleBillItem { Color = "", Rate = "10", Quantity = "2" };
            Assert.Null(line.Amount);
            Assert.Equal(0, changes);

            line.Run = true;
            line.Quantity = "3";
            Assert.Equal("30.00", line.Amount);
            Assert.Equal(1, changes);
        }
        finally
        {
            SaleBillItem.AmountChanged -= count;
        }
    }
}
