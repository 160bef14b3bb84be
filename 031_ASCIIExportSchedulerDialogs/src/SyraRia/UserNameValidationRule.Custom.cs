/*
 * Rejects a user name shorter than three characters, judged by the value's ToString text: "ab"
 * fails with the message "Incorrect User Name", while "abc" passes with no error content.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
namespace BrineLia.SyraRia
{
    public class UserNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            String stringMessage = "Incorrect User Name";
            String stringUserName = value.ToString();
            if (stringUserName.Length < 3)
                return new ValidationResult(false, stringMessage);

            return new ValidationResult(true, null);
        }
    }
}
