/*
 * Draws a five-bar loading animation whose bar heights rotate one position every 200 milliseconds
 * while the Run property is true. Setting Run to true starts a new loop with a fresh cancellation
 * source; setting it to false cancels that source, and the loop stops at its next check. The label
 * text and background color can be set directly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace SelbeZo
{
    public partial class LoadView : ContentView
    {
        public LoadView()
        {
            InitializeComponent();
            // Starting heights form a peak in the middle: 33, 66, 99, 66, 33.
            Height1 = 33;
            Height2 = 66;
            Height3 = 99;
            Height4 = 66;
            Height5 = 33;
        }
        public double Height1 { get; set; }
        public double Height2 { get; set; }
        public double Height3 { get; set; }
        public double Height4 { get; set; }
        public double Height5 { get; set; }
        /// <summary>
        /// Bindable so Run can be driven from XAML bindings; each change goes through OnRunChanged.
        /// </summary>
        public static readonly BindableProperty RunProperty =
        BindableProperty.Create(
            propertyName: "Run",
            returnType: typeof(bool),
            declaringType: typeof(LoadView),
            defaultValue: false,
            propertyChanged: OnRunChanged);

        public bool Run
        {
            get => (bool)GetValue(RunProperty);
            set => SetValue(RunProperty, value);
        }

        private static void OnRunChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (LoadView)bindable;

            // True replaces the stored source with a new one and starts LoadRun without awaiting
            // it; false cancels the current source, or does nothing if none has been created yet.
            if ((bool)newValue)
            {
                control.cancellationTokenSource = new CancellationTokenSource();
                control.LoadRun(control.cancellationTokenSource.Token);
            }
            else
            {
                control.cancellationTokenSource?.Cancel();
            }
        }
        public void SetLoadText(string text)
        {
            txtLoad.Text = text;
        }
        public void SetBackColor(Color c)
        {
            BackGrid.BackgroundColor = c;
        }
        private bool run = false;
        /// <summary>
        /// Scratch copies of the five heights, so the rotation reads every old value before any is
        /// overwritten.
        /// </summary>
        public double H1 = 0;
        public double H2 = 0;
        public double H3 = 0;
        public double H4 = 0;
        public double H5 = 0;
        private async void LoadRun(CancellationToken token)
        {
            // Task.Delay is not given the token, so a cancel during the wait still lets one more
            // rotation run before the loop exits.
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(200);
                if (Height1 == 100)
                {
                    H5 = 30;
                }
                else
                {
                    H5 = H5 + 2;
                }
                // Copies out the old heights, then gives each bar the previous bar's height and
                // moves the last one to the front; from 33, 66, 99, 66, 33 one pass gives 33, 33,
                // 66, 99, 66, so the peak travels left to right.
                H1 = this.Height1;
                H2 = this.Height2;
                H3 = this.Height3;
                H4 = this.Height4;
                H5 = this.Height5;
                this.Height1 = H5;
                this.Height2 = H1;
                this.Height3 = H2;
                this.Height4 = H3;
                this.Height5 = H4;
                // Only HeightRequest changes the drawn bars; the HeightN properties alone do not
                // notify the UI.
                Line1.HeightRequest = Height1;
                Line2.HeightRequest = Height2;
                Line3.HeightRequest = Height3;
                Line4.HeightRequest = Height4;
                Line5.HeightRequest = Height5;
            }

        }
        /// <summary>
        /// Held so OnRunChanged can cancel the loop started by the most recent true value.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
    }
}
