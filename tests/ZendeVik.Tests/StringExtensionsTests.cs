/*
 * Pins the parsing and formatting helpers: only exact HH:mm times, a null date string, parentheses
 * around the area code and the email domain check.
 */
using System;
using Xunit;
using ZendeVik.Util;

namespace ZendeVik.Tests
{
    public class StringExtensionsTests
    {
        [Fact]
        public void HorarioSoNaFormaHHmm()
        {
            Assert.Equal(new TimeSpan(7, 30, 0), "07:30".ToTimeSpan());
            // A single-digit hour is not HH:mm, so it gives zero instead of 7:30.
            Assert.Equal(TimeSpan.Zero, "7:30".ToTimeSpan());
            Assert.Equal(DateTime.MinValue, ((string)null).ToDateTime());
            // This date string has 13 in its second field, so it is read month first.
            Assert.Equal(new DateTime(2026, 12, 13, 8, 5, 0), "12/13/2026 08:05".ToDateTime());
        }

        [Fact]
        public void TelefoneGanhaOsParentesesDoDdd()
        {
            Assert.Equal("(55)51234", "5551234".PhoneFormat());
            // Existing parentheses and the space are expected to collapse into the same form.
            Assert.Equal("(55)51234", "(55) 51234".PhoneFormat());
            Assert.Equal("", "".PhoneFormat());
        }

        [Fact]
        public void EmailValido()
        {
            Assert.True("gestor@zendevik.com.br".MailValid());
            Assert.True("gestor@zendevik.info".MailValid());
            // A domain without a dot and suffix is rejected.
            Assert.False("gestor@zendevik".MailValid());
        }
    }
}
