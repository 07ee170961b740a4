/*
 * Sanction extended with its remaining amount, a currency and the member's name, plus two display
 * texts; Display puts the amount and the currency in parentheses after the name.
 */
namespace TontinardDtos
{
    public  class SanctionView : Sanction
    {
        public virtual string RestAmountDisplay
        {
            get
            {
                return $"{RestAmount}{Currency}";
            }
        }
        public decimal RestAmount { get; set; }
        public virtual string Currency { get; set; }
        public virtual string UserFullName { get; set; }

        public virtual string Display
        {
            get
            {
                return $"{UserFullName} ({RestAmount} {Currency})";
            }
        }
    }
}
