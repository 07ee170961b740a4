/*
 * Text box that rejects typed input other than a single letter, digit, @, dot, underscore or
 * hyphen.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace TontinardApp.Utils
{
    public class AlphabetTextBox : TextBox
    {
        /// <summary>
        /// Anchored to one character, so multi-character input is always rejected.
        /// </summary>
        private static readonly Regex regex = new Regex(@"^[A-Za-z0-9@._-]$");

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }

            base.OnPreviewTextInput(e);
        }
    }
}
