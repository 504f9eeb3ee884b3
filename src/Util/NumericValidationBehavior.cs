/*
 * Keeps an Entry's text to digits by handling TextChanged while attached and dropping the last
 * character when the new text holds any non-digit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ZendeVik.Util
{
    public class NumericValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;

            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;

            base.OnDetachingFrom(entry);
        }

        static void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Empty or whitespace-only text skips the check, so the field can be cleared.
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                // For example, "12a" becomes "12"; setting Text raises TextChanged again, and "12"
                // then passes unchanged.
                bool isValid = args.NewTextValue.ToCharArray().All(x => Char.IsDigit(x));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
    }
}
