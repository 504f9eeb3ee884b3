/*
 * String helpers that turn text into dates, times of day and a bracketed phone prefix, and test
 * mail addresses against a pattern. The conversions catch every exception and return a fixed
 * fallback instead of failing.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace ZendeVik.Util {
    public static class StringExtensions {
        /// <summary>
        /// Parses with US rules and treats a value without a zone as local; null or unparseable
        /// text gives DateTime.MinValue.
        /// </summary>
        public static DateTime ToDateTime(this string self) {
            try {
                return DateTime.Parse(self, new CultureInfo("en-US"), DateTimeStyles.AssumeLocal);
            } catch {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Needs exact 24-hour "HH:mm" text, e.g. "14:30" gives 14:30:00; anything else gives a
        /// zero span.
        /// </summary>
        public static TimeSpan ToTimeSpan(this string self) {
            try {
                DateTime dateTime = DateTime.ParseExact(self, "HH:mm", CultureInfo.InvariantCulture);
                return dateTime.TimeOfDay;
            } catch {
                return new TimeSpan(0, 0, 0);
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged.
        /// </summary>
        public static string PhoneFormat(this string self) {
            if (!String.IsNullOrEmpty(self)) {
                // Parentheses and spaces are stripped, "(" is prepended and ")" is inserted at
                // index 3, so "12 3456" becomes "123456", then "(123456", then "(12)3456".
                string phone = self.ToString().Replace("(", "").Replace(")", "");
                phone = phone.Replace(" ", "");                
                if (phone.Length > 0) {
                    if (phone.Substring(0, 1) != "(") {
                        phone = phone.Replace("(", "");
                        phone = "(" + phone;
                    }
                    if (phone.Length > 3 && phone.Substring(3, 1) != "(") {
                        phone = phone.Replace(")", "");
                        phone = phone.Substring(0, 3) + ")" + phone.Substring(3);
                    }
                }
                return phone;
            }

            return self;

        }

        public static bool MailValid(this string self) {            
            return Regex.Match(self, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$").Success;
        }
    }
}
