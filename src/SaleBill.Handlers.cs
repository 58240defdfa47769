/*
 * Handles the sale bill screen's events: browsing a category tree fetched through the hub,
 * changing item quantities, toggling a coupon discount, picking a site and saving the bill.
 * Listflow works as a navigation stack. Each successful category tap pushes the tapped entry, and
 * the back button pops the last entry and restores the view that matches it. The async handlers
 * set Load to true while they work and back to false on each return path.
 */
using SelbeZo.Model;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Storage;
using System.Globalization;
using System.Net.WebSockets;
namespace SelbeZo;

public partial class SaleBill : ContentPage
{
	/// <summary>
	/// Next picks the branch: 1 reloads the child categories, 0 replaces the list with the fetched
	/// items, and -1 switches to the unit list. Any other value only toggles Load. The entry is
	/// pushed to Listflow only after its fetch succeeds.
	/// </summary>
	private async void OnCategoryTapped(CategoryList list)
	{
		Load = true;
		if (list.Next == 1)
		{
			await RefreshCategory(list.Id.ToString());
			Listflow.Add(list);
			txtProName.Text = list.CategoryName;
		}
		else if (list.Next == 0)
		{
			List<CategoryList> lt = new List<CategoryList>();
			try
			{
				lt = await _signalRHub.GetSelectedItem(list.Id.ToString());
			}
			catch (Exception ex)
			{
				// On failure the displayed list and Listflow stay unchanged, so back navigation
				// still matches the screen.
				await DisplayAlert("Warning", ex.ToString(), "Ok");
				Load = false;
				return;
			}
			Categorylist.Clear();
			foreach (var item in lt)
			{
				Categorylist.Add(item);
			}
			Listflow.Add(list);
			txtProName.Text = list.CategoryName;
		}
		else if (list.Next == -1)
		{

			List<UnitCon> lt = new List<UnitCon>();
			try
			{
				lt = await _signalRHub.GetUnitList(list.Id.ToString());


			}
			catch (Exception ex)
			{
				await DisplayAlert("Warning", ex.ToString(), "Ok");
				Load = false;
				return;
			}
			CategoryListView.IsVisible = false;
			UnitListView.IsVisible = true;
			Unitlist.Clear();
			foreach (var item in lt)
			{
				Unitlist.Add(item);
			}
			Listflow.Add(list);
			txtProName.Text = list.CategoryName;
		}
		Load = false;
	}
	private async void btnItemList_Clicked(object sender, EventArgs e)
	{
		Load = true;
		pnlNewBill.IsVisible = false;
		pnlItemList.IsVisible = true;
		await RefreshCategory("0");
		// The root entry, with Id 0, an empty name and Parent 0, is the marker btnListBack uses to
		// return to the new bill panel.
		Listflow = new List<CategoryList>() { new CategoryList() { Id = 0, CategoryName = "", Next = 1, Parent = 0 } };
		Load = false;
	}
	private async void btnListBack_Clicked(object sender, EventArgs e)
	{
		Load = true;
		if (Listflow.Any())
		{
			CategoryList lf = Listflow.Last();
			if (lf.Parent == 0 && lf.CategoryName == "")
			{
				pnlNewBill.IsVisible = true;
				pnlItemList.IsVisible = false;
			}
			else if (lf.Next == -1)
			{
				CategoryListView.IsVisible = true;
				UnitListView.IsVisible = false;
			}
			else
			{
				// Any other level reloads the children of the entry's parent, which is the
				// previous level.
				await RefreshCategory(lf.Parent.ToString());
			}
			// The entry is popped only after the view for it has been restored.
			Listflow.Remove(lf);
		}
		else
		{
			pnlItemList.IsVisible = false;
			pnlSearchItem.IsVisible = true;
		}
		Load = false;
	}
	/// <summary>
	/// Decrements but never goes below 1. For example, "3" becomes "2", while "1" and "0.5" stay as
	/// they are. Unparsable text is left untouched.
	/// </summary>
	private void btnSubtractQtyUClicked(SaleBillItem sb)
	{
		if (sb.Quantity != null)
		{
			decimal val = 0;
			if (decimal.TryParse(sb.Quantity, out val))
			{
				val = decimal.Parse(sb.Quantity);
				if (val > decimal.One)
				{
					val -= decimal.One;
				}
				sb.Quantity = val.ToString();
			}
		}
	}
	/// <summary>
	/// Increments parsed text, so "2" becomes "3". Unparsable text is reset to "1".
	/// </summary>
	private void btnAddQtyUClicked(SaleBillItem sb)
	{
		if (sb.Quantity != null)
		{
			decimal val = 0;
			if (decimal.TryParse(sb.Quantity, out val))
			{
				val = decimal.Parse(sb.Quantity) + decimal.One;
				sb.Quantity = val.ToString();
			}
			else
			{
				sb.Quantity= "1";
			}
		}
	}
	private void btnAddQty_Clicked(object sender, EventArgs e)
	{
		var parent = (sender as Button)?.Parent;
		if (parent != null)
		{
			var qtyEntry = parent.FindByName<Entry>("txtQty");
			if (qtyEntry != null)
			{
				decimal val = 0;
				// Blank text counts as 0, so the first tap shows "0" rather than "1".
				if (!string.IsNullOrWhiteSpace(qtyEntry.Text))
				{
					val = decimal.Parse(qtyEntry.Text) + decimal.One;
				}
				qtyEntry.Text = val.ToString();
				qtyEntry.Focus();
			}
		}
	}
	private void btnSubtractQty_Clicked(object sender, EventArgs e)
	{
		var parent = (sender as Button)?.Parent;
		if (parent != null)
		{
			var qtyEntry = parent.FindByName<Entry>("txtQty");
			if (qtyEntry != null)
			{
				decimal val = 0;
				// Blank text is left as it is, and only focus moves back to the entry.
				if (!string.IsNullOrWhiteSpace(qtyEntry.Text))
				{
					val = decimal.Parse(qtyEntry.Text);
					if (val > decimal.One)
					{
						val -= decimal.One;
					}
					qtyEntry.Text = val.ToString();
				}
				qtyEntry.Focus();
			}
		}
	}
	private void btnCouponApply_Clicked(object sender, EventArgs e)
	{
		if (!string.IsNullOrWhiteSpace(txtCouponCode.Text))
		{
			// The button's text doubles as the toggle state. The code applies only when the text
			// reads Apply and the code matches.
			if (btnCouponApply.Text == "Apply" && txtCouponCode.Text == "SAVE5")
			{
				// The discount is 5% of TotalAmount, rounded to 2 decimals. For example, 250.30
				// gives 12.515, which rounds to 12.52.
				decimal val = TotalAmount * decimal.Parse("0.05");
				val = Math.Round(val, 2);
				Dis = val;
				foreach (var item in Items)
				{
					item.Disper = "5";
				}
				// The button styling is swapped on the main thread so that it shows Remove and the
				// code can't be edited while the discount is active.
				MainThread.BeginInvokeOnMainThread(() =>
				{
					btnCouponApply.TextColor = Color.FromArgb("#005071");
					btnCouponApply.BorderColor = Color.FromArgb("#005071");
					btnCouponApply.BackgroundColor = Colors.White;
					btnCouponApply.Text = "Remove";
					txtCouponCode.IsReadOnly = true;
				});
			}
			else if (btnCouponApply.Text == "Remove")
			{
				Dis = 0;
				foreach (var item in Items)
				{
					item.Disper = "0";
				}
				MainThread.BeginInvokeOnMainThread(() =>
				{
					btnCouponApply.TextColor = Colors.White;
					btnCouponApply.BackgroundColor = Color.FromArgb("#005071");
					btnCouponApply.BorderColor = Color.FromArgb("#005071");
					btnCouponApply.Text = "Apply";
					txtCouponCode.IsReadOnly = false;
				});
			}
		}

	}
	private void btnPreview_Clicked(object sender, EventArgs e)
	{
		pnlSaveBill.IsVisible = false;
		pnlPreviewBill.IsVisible = true;
	}

	private async void btnProceedtopay_Clicked(object sender, EventArgs e)
	{
		await DisplayAlert("Alert", "Here I want integrate Payment Gateway.", "Ok");
		// Save is not awaited, so it starts after the alert closes and this handler returns at
		// once.
		Save();
	}
	/// <summary>
	/// Builds the bill header from the hub's user and the current totals, and sends it with a
	/// snapshot of Items. The date is formatted as day, abbreviated month and year, then
	/// uppercased. Only result codes 200 and 400 show a message; any other code ends without one.
	/// </summary>
	private async void Save()
	{
		Load = true;
		BillDetail bl = new BillDetail()
		{
			Date = DateTime.Now.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture).ToUpper(),
			Mob = _signalRHub._userId.Mob,
			AccTyp = _signalRHub._userId.UserType,
			AccName = _signalRHub._userId.UserName,
			Coupon = txtCouponCode.Text,
			TotAmt = TotalAmount.ToString("F2"),
			NetAmt = NetAmount.ToString("F2"),
			Totdis = Dis.ToString(),
			Freight = Freight.ToString(),
			Scheme = "0",
			Siteid = Siteid,
			Sitename = txtSiteName.Text,
		};
		try
		{
			var _reslt = await _signalRHub.SaveBill(Items.ToList(), bl);
			if (_reslt.Code == 400)
			{
				await DisplayAlert("Alert", _reslt.Msg, "Ok");
				Load=false; return;
			}
			if (_reslt.Code == 200)
			{
				await DisplayAlert("Successfull.", _reslt.Msg, "Ok");
				Load=false; return;
			}
		}
		catch (Exception ex)
		{
			await DisplayAlert("Warning", ex.ToString(), "Ok");
			Load = false;
			return;
		}
		Load = false;
	}
	private void btnSiteBack_Clicked(object sender, EventArgs e)
	{
		Load = true;
		pnlSaveBill.IsVisible = true;
		pnlSiteList.IsVisible = false;
		Load = false;
	}

	private async void btnSelectSite_Clicked(object sender, EventArgs e)
	{
		Load = true;
		// The site list is loaded before its panel is shown.
		await RefreshList();
		pnlSaveBill.IsVisible = false;
		pnlSiteList.IsVisible = true;
		Load = false;
	}

	private void btnNew_Clicked(object sender, EventArgs e)
	{
	}
}
