/*
 * Reformats a one-line JSON string with newlines and indentation in a single character scan,
 * without parsing it; the one-argument form indents with two spaces.
 */
using System;
using System.Linq;
using System.Windows;

namespace Dimmer
{
    // https://stackoverflow.com/questions/4580397/json-formatter-in-c
    // https://stackoverflow.com/questions/2661763/how-to-construct-a-manual-json-object-out-of-a-c-sharp-object
    static class JsonExtensions
    {
        public static string PrettifyJson(this object value)
        {
            return PrettifyJson(value, "  "); // 2 spaces for Json
        }

        public static string PrettifyJson(this object value, string indentString)
        {
            try
            {
                int indentation = 0;
                // Counts the double quotes seen so far; an even count at a comma means the comma
                // lies outside a string value, so commas inside strings don't start new lines.
                int quoteCount = 0;
                var result =
                    from ch in value.ToString()
                    let quotes = ch == '"' ? quoteCount++ : quoteCount
                    let lineBreak = ch == ',' && quotes % 2 == 0 ? ch + Environment.NewLine + string.Concat(Enumerable.Repeat(indentString, indentation)) : null
                    let openChar = (ch == '{' || ch == '[') ? ch + Environment.NewLine + string.Concat(Enumerable.Repeat(indentString, ++indentation)) : ch.ToString()
                    let closeChar = (ch == '}' || ch == ']') ? Environment.NewLine + string.Concat(Enumerable.Repeat(indentString, --indentation)) + ch : ch.ToString()
                    select lineBreak == null ? (openChar.Length > 1 ? openChar : closeChar) : lineBreak;

                return string.Concat(result);
            }
            catch (Exception ex)
            {
                // If the indentation goes below zero, Enumerable.Repeat throws; the error is shown
                // and the input text is returned unchanged.
                MessageBox.Show("JE(PJ)\n\n" + ex.Message + App.DevMsgLine, "Dimmer");
                return value.ToString();
            }
        }
    }
}
