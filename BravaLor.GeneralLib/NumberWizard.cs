using System.Text;

namespace BravaLor.GeneralLib
{
    /// <summary>
    /// Turns phone numbers as people write them into international format (+ country code, area code,
    /// subscriber number, digits only), using the country calling code and area code of the numbers'
    /// home (e.g. "31" and "20").
    /// </summary>
    public class NumberWizard
    {
        private readonly string mCountryCode;
        private readonly string mAreaCode;

        public NumberWizard(string aCountryCode, string aAreaCode)
        {
            mCountryCode = DigitsOf(aCountryCode);
            mAreaCode = DigitsOf(aAreaCode).TrimStart('0');
        }

        /// <summary>
        /// "+31 (0)20-123 4567", "0031 20 1234567", "020 1234567" and, with area code 20, "1234567" all
        /// give "+31201234567". Returns "" for text that is not a phone number (letters, too few digits).
        /// </summary>
        public string InternationalFormat(string aNumber)
        {
            if (string.IsNullOrWhiteSpace(aNumber))
            {
                return "";
            }
            string lNumber = aNumber.Trim();
            // "(0)" marks a trunk prefix that is dropped when dialling internationally
            lNumber = lNumber.Replace("(0)", "");

            StringBuilder lDigits = new StringBuilder();
            bool lPlus = false;
            foreach (char lChar in lNumber)
            {
                if (char.IsDigit(lChar))
                {
                    lDigits.Append(lChar);
                }
                else if (lChar == '+' && lDigits.Length == 0 && !lPlus)
                {
                    lPlus = true;
                }
                else if (lChar != ' ' && lChar != '-' && lChar != '.' && lChar != '/' && lChar != '(' && lChar != ')')
                {
                    return "";
                }
            }
            string lResult = lDigits.ToString();
            if (lResult.Length < 3)
            {
                return "";
            }

            if (lPlus)
            {
                return "+" + lResult;
            }
            if (lResult.StartsWith("00"))
            {
                return "+" + lResult.Substring(2);
            }
            if (mCountryCode == "")
            {
                return lResult;
            }
            if (lResult.StartsWith("0"))
            {
                return "+" + mCountryCode + lResult.Substring(1);
            }
            return "+" + mCountryCode + mAreaCode + lResult;
        }

        private static string DigitsOf(string aText)
        {
            StringBuilder lDigits = new StringBuilder();
            foreach (char lChar in aText ?? "")
            {
                if (char.IsDigit(lChar))
                {
                    lDigits.Append(lChar);
                }
            }
            return lDigits.ToString();
        }
    }
}
