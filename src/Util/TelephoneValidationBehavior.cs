/*
 * Attaches to an Entry and, on each non-blank text change, drops characters other than digits and
 * parentheses, then writes the text back through PhoneFormat. Attach and detach add and remove the
 * same static handler, so it keeps no per-entry state and casts the sender back to Entry.
 */
using System;
using Xamarin.Forms;

namespace ZendeVik.Util {
    public class TelephoneValidationBehavior : Behavior<Entry> {
        protected override void OnAttachedTo(Entry entry) {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry) {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        static void OnEntryTextChanged(object sender, TextChangedEventArgs args) {
            // Blank or whitespace-only text is left as typed, so a cleared field is not
            // reformatted.
            if (!string.IsNullOrWhiteSpace(args.NewTextValue)) {
                string entryObj = args.NewTextValue;
                System.Text.StringBuilder sbText = new System.Text.StringBuilder(entryObj);

                for (int i = 0; i < sbText.Length; i++) {
                    char ch = sbText[i];
                    // Parentheses are kept here, although PhoneFormat strips them and adds its
                    // own.
                    if (!char.Equals(ch, '0') && !char.Equals(ch, '1') && !char.Equals(ch, '2') && !char.Equals(ch, '3') && !char.Equals(ch, '4') && !char.Equals(ch, '5') && !char.Equals(ch, '6') &&
                        !char.Equals(ch, '7') && !char.Equals(ch, '8') && !char.Equals(ch, '9') && !char.Equals(ch, '(') && !char.Equals(ch, ')'))
                        sbText.Remove(i, 1);
                }
                
                ((Entry)sender).Text = sbText.ToString().PhoneFormat();
            }
        }
    }    
}
