using System.Linq;

namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Helper
{
    /// <summary>
    /// Checks of the IBANs (sheba numbers) a purchase sends money to.
    /// </summary>
    internal static class IbanHelper
    {
        /// <summary>
        /// ISO 13616 check: two letters, two check digits and an alphanumeric account part, 15 to 34
        /// characters, with the number read from the rearranged text giving 1 modulo 97.
        /// </summary>
        internal static bool IsValid(string iban)
        {
            if (iban == null || iban.Length < 15 || iban.Length > 34 || !iban.All(char.IsAsciiLetterOrDigit)
                || !char.IsAsciiLetterUpper(iban[0]) || !char.IsAsciiLetterUpper(iban[1]) || !char.IsAsciiDigit(iban[2]) || !char.IsAsciiDigit(iban[3]))
                return false;
            int remainder = 0;
            foreach (char c in iban.Substring(4) + iban.Substring(0, 4))
            {
                int value = char.IsAsciiDigit(c) ? c - '0' : char.ToUpperInvariant(c) - 'A' + 10;
                remainder = (value > 9 ? remainder * 100 + value : remainder * 10 + value) % 97;
            }
            return remainder == 1;
        }
    }
}
