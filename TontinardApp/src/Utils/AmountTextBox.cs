/*
 * Text box that accepts only digits and commas, and with MaxValue set also rejects input that
 * would parse above it.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace TontinardApp.Utils
{
    public class AmountTextBox : TextBox
    {
        private static readonly Regex _regex = new Regex("[^0-9,]+");

        public decimal? MaxValue { get; set; }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (_regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }

            decimal decimalOut;

            // Builds the text the edit would produce by replacing the selection with the input,
            // parsed in the current culture; e.g. "12" plus "5" gives 125, rejected when MaxValue
            // is 100.
            if (MaxValue.HasValue && decimal.TryParse(this.Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text), out decimalOut))
            {
                if (decimalOut > MaxValue.Value)
                {
                    e.Handled = true;
                }
            }

            base.OnPreviewTextInput(e);
        }
    }
}
