/*
 * Keeps one editable sale-bill line for data binding, and every property change raises
 * PropertyChanged. Recalculation happens only while Run is true. Until then, setters just store
 * values, so a line can be loaded without changes rippling through it. UpdateRatefromDis and
 * UpdateDis are called from outside to move between MRP, Discount and Rate in either direction.
 * Every number is held as a string, read through StrToDec and written back with two decimals.
 */
using System.ComponentModel;

namespace SelbeZo.Model
{
    /// <summary>
    /// Editable bill line whose setters chain recalculations: Rate feeds Amount and Rate2, Disper
    /// feeds Rate2, and Rate2 feeds Amount2.
    /// </summary>
    public class SaleBillItem : INotifyPropertyChanged
    {
        private string _id;
        private string _item;
        private string _color;
        private string _colorCharge;
        private string _quantity;
        private string _pack;
        private string _mrp;
        private string _discount;
        private string _rate;
        private string _amount;
        private string _disper;
        private string _disperval;
        private string _rate2;
        private string _amount2;
        private string _brand;
        private bool _isSelected;

        /// <summary>
        /// Static, so one subscription hears every instance. It fires after each UpdateAmount that
        /// passes the Run check, even when Amount ends up blank. It does not fire when Amount is
        /// assigned directly.
        /// </summary>
        public static event Action? AmountChanged;

        /// <summary>
        /// Gate checked first by every Update method. While it is false, no derived field (Rate,
        /// Amount, Rate2, Disperval, Amount2, Discount) is recalculated.
        /// </summary>
        public bool Run { get; set; }
        public bool Focus { get; set; }

        public int TRFactor { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
        public int Returnable { get; set; }
        public bool Tintable { get; set; }
        public bool Mfactor { get; set; }
        public string sr { get; set; }
        public string Id
        {
            get => _id;
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }
        public string Item
        {
            get => _item;
            set
            {
                if (_item != value)
                {
                    _item = value;
                    OnPropertyChanged(nameof(Item));
                }
            }
        }
        /// <summary>
        /// Recomputes Amount because a colour with a blank ColorCharge makes UpdateAmount blank the
        /// Amount.
        /// </summary>
        public string Color
        {
            get => _color;
            set
            {
                if (_color != value)
                {
                    _color = value;
                    OnPropertyChanged(nameof(Color));
                    UpdateAmount();
                }
            }
        }
        public string ColorCharge
        {
            get => _colorCharge;
            set
            {
                if (_colorCharge != value)
                {
                    _colorCharge = value;
                    OnPropertyChanged(nameof(ColorCharge));
                    // A charge without a colour is forced to "0". The nested assignment re-enters
                    // this setter, stores "0" and then finds the value unchanged, and this return
                    // skips UpdateRate. A null Color does not match this check.
                    if (Color == "")
                    {
                        ColorCharge = "0";
                        return;
                    }
                    // Otherwise Rate becomes ExRate plus this charge. Through the Rate setter,
                    // that change flows on to Amount, Rate2, Disperval and Amount2.
                    UpdateRate();
                }
            }
        }
        public string Quantity
        {
            get => _quantity;
            set
            {
                if (_quantity != value)
                {
                    _quantity = value;
                    OnPropertyChanged(nameof(Quantity));
                    // UpdateAmount must run before UpdateAmount2, because UpdateAmount2 blanks
                    // Amount2 whenever Amount is blank.
                    UpdateAmount();
                    UpdateAmount2();
                }
            }
        }
        public string Pack
        {
            get => _pack;
            set
            {
                if (_pack != value)
                {
                    _pack = value;
                    OnPropertyChanged(nameof(Pack));
                }
            }
        }
        public string MRP
        {
            get => _mrp;
            set
            {
                if (_mrp != value)
                {
                    _mrp = value;
                    OnPropertyChanged(nameof(MRP));
                    // Only Amount is recomputed here. Rate and Discount keep their values until
                    // UpdateRatefromDis or UpdateDis is called.
                    UpdateAmount();
                }
            }
        }
        /// <summary>
        /// Setting Discount recalculates nothing by itself. UpdateRatefromDis reads it later.
        /// </summary>
        public string Discount
        {
            get => _discount;
            set
            {
                if (_discount != value)
                {
                    _discount = value;
                    OnPropertyChanged(nameof(Discount));
                }
            }
        }

        /// <summary>
        /// Plain property that UpdateRate adds to ColorCharge. Setting it alone does not change
        /// Rate; only a ColorCharge change triggers that.
        /// </summary>
        public string ExRate { get; set; }

        public string Rate
        {
            get => _rate;
            set
            {
                if (_rate != value)
                {
                    _rate = value;
                    OnPropertyChanged(nameof(Rate));
                    // Amount is recomputed before Rate2, so the UpdateAmount2 reached through the
                    // Rate2 setter sees the current Amount.
                    UpdateAmount();
                    // The discount percentage follows the new rate into Rate2 and Disperval.
                    UpdateRate2();
                }
            }
        }
        public string Amount
        {
            get => _amount;
            set
            {
                if (_amount != value)
                {
                    _amount = value;
                    OnPropertyChanged(nameof(Amount));
                }
            }
        }
        public string Disper
        {
            get => _disper;
            set
            {
                if (_disper != value)
                {
                    _disper = value;
                    OnPropertyChanged(nameof(Disper));
                    // Changing the percentage recomputes Rate2 and Disperval from the current
                    // Rate, as changing Rate does.
                    UpdateRate2();
                }
            }
        }
        public string Disperval
        {
            get => _disperval;
            set
            {
                if (_disperval != value)
                {
                    _disperval = value;
                    OnPropertyChanged(nameof(Disperval));
                }
            }
        }
        public string Rate2
        {
            get => _rate2;
            set
            {
                if (_rate2 != value)
                {
                    _rate2 = value;
                    OnPropertyChanged(nameof(Rate2));
                    UpdateAmount2();
                }
            }
        }
        public string Amount2
        {
            get => _amount2;
            set
            {
                if (_amount2 != value)
                {
                    _amount2 = value;
                    OnPropertyChanged(nameof(Amount2));
                }
            }
        }
        public string Brand
        {
            get => _brand;
            set
            {
                if (_brand != value)
                {
                    _brand = value;
                    OnPropertyChanged(nameof(Brand));
                }
            }
        }

        /// <summary>
        /// Example: ExRate "150" and ColorCharge "12.5" give Rate "162.50". A blank or unparsable
        /// ExRate counts as 0.
        /// </summary>
        private void UpdateRate()
        {
            if (!Run)
                return;

            Rate = (StrToDec(ExRate) + StrToDec(ColorCharge)).ToString("F2");
        }

        /// <summary>
        /// Example: Rate "180.00" and Disper "5" give Rate2 "171.00" and Disperval "9.00". A zero,
        /// negative, blank or unparsable Disper copies Rate unchanged into Rate2 and sets Disperval
        /// to "0.00".
        /// </summary>
        private void UpdateRate2()
        {
            if (!Run)
                return;

            decimal disper = StrToDec(Disper);
            if (disper > 0)
            {
                Rate2 = (StrToDec(Rate) * (1 - disper / 100)).ToString("F2");
                Disperval = (StrToDec(Rate) - StrToDec(Rate2)).ToString("F2");
            }
            else
            {
                Rate2 = Rate;
                Disperval = "0.00";
            }
        }

        /// <summary>
        /// Derives Rate from MRP less Discount percent, rounded to two places. For example, MRP
        /// "200" and Discount "10" give Rate "180.00", which then drives Amount and Rate2 through
        /// the Rate setter. A zero or unparsable MRP sets Rate to "0.00".
        /// </summary>
        public void UpdateRatefromDis()
        {
            if (!Run)
                return;

            decimal mrp = StrToDec(MRP);
            decimal dis = StrToDec(Discount);
            if (mrp != 0)
            {
                mrp = mrp * (1 - dis / 100);
                decimal roundvalue = Math.Round(mrp, 2);
                Rate = roundvalue.ToString("F2");
            }
            else
            {
                Rate = "0.00";
            }


        }

        /// <summary>
        /// Inverse of UpdateRatefromDis: Discount becomes the percentage by which Rate is below
        /// MRP. MRP 200 and Rate 150 give "25.00", and a Rate above MRP gives a negative value.
        /// When MRP reads as 0, the division is skipped and Discount becomes "0.00".
        /// </summary>
        public void UpdateDis()
        {
            if (!Run)
                return;

            decimal mrp = StrToDec(MRP);
            if (mrp != 0)
            {
                mrp = (mrp - StrToDec(Rate)) / mrp * 100;
                mrp = Math.Round(mrp, 2); 
            }
            Discount = mrp.ToString("F2");
        }

        /// <summary>
        /// Amount is Quantity times Rate, so 3 and 180 give "540.00". Amount is left blank when a
        /// colour has no charge, or when Quantity or Rate is blank. Only "" counts as blank; a null
        /// passes these checks and is read as 0.
        /// </summary>
        private void UpdateAmount()
        {
            if (!Run)
                return;
            if (Color != "" && ColorCharge == "")
            {
                Amount = "";
                AmountChanged?.Invoke();
                return;
            }

            if (Quantity == "")
            {
                Amount = "";
                AmountChanged?.Invoke();
                return;
            }


            if (Rate == "")
            {
                Amount = "";
                AmountChanged?.Invoke();
                return;
            }

            Amount = (StrToDec(Quantity) * StrToDec(Rate)).ToString("F2");
            AmountChanged?.Invoke();
        }

        /// <summary>
        /// Amount2 is Quantity times the discounted Rate2, so 3 and 171 give "513.00". It is
        /// blanked whenever Amount is blank, so the conditions that blank Amount also blank Amount2
        /// on this path.
        /// </summary>
        private void UpdateAmount2()
        {
            if (!Run)
                return;

            if (Amount == "")
            {
                Amount2 = "";
                return;
            }


            Amount2 = (StrToDec(Quantity) * StrToDec(Rate2)).ToString("F2");
        }
        /// <summary>
        /// Turns a field into a decimal for the calculations. An empty string gives 0, and any text
        /// decimal.Parse rejects, null included, gives 0 through the catch instead of throwing.
        /// Parsing follows the current culture.
        /// </summary>
        private decimal StrToDec(string str)
        {
            decimal result = new();
            try
            {
                if (str == "")
                {
                    return 0;
                }
                if (str != null || str != "")
                {
                    result = decimal.Parse(str, null);
                }

            }
            catch
            {
                result = 0;
            }
            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
