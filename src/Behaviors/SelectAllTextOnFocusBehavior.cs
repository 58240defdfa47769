using Microsoft.Maui.Controls;

namespace SelbeZo.Behaviors
{
    public class SelectAllTextOnFocusBehavior : Microsoft.Maui.Controls.Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.Focused += OnEntryFocused;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.Focused -= OnEntryFocused;
        }

        private void OnEntryFocused(object sender, FocusEventArgs e)
        {
            if (sender is Entry entry)
            {
                #if ANDROID
                if (entry.Handler?.PlatformView is Android.Widget.EditText nativeEditText)
                {
                    nativeEditText.SelectAll();
                }
                #endif
            }
        }
    }
}
