/*
 * Text box for digit input that can also reject input that would make the integer exceed MaxValue.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace TontinardApp.Utils
{
    public class DigitTextBox : TextBox
    {
        public int? MaxValue { get; set; }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the last character of the composed text is tested.
            if (!char.IsDigit(e.Text[e.Text.Length - 1]))
            {
                e.Handled = true;
            }

            int intOut;
            // With MaxValue 31, typing "5" after "3" gives 35 and is blocked; text beyond int
            // range fails to parse and skips this test.
            if (MaxValue.HasValue && int.TryParse(this.Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text), out intOut))
            {
                if (intOut > MaxValue.Value)
                {
                    e.Handled = true;
                }
            }
            base.OnPreviewTextInput(e);
        }
    }
}
