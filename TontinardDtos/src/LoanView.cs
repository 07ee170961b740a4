/*
 * Loan extended with the remaining amount, the member's name, a currency and a group id, plus two
 * display texts built from them.
 */
namespace TontinardDtos
{
    public  class LoanView :Loan
    {

        public virtual string RestAmountDisplay
        {
            get
            {
                return $"{RestAmount}{Currency}";
            }
        }

        public virtual decimal RestAmount { get; set; }

        public virtual string UserFullName { get; set; }
        public virtual string Currency { get; set; }
        /// <summary>
        /// Puts a space before the currency, unlike RestAmountDisplay.
        /// </summary>
        public virtual string Display
        {
            get
            {
                return $"{UserFullName} ({RestAmount} {Currency})";
            }
        }
        public  virtual int CashflowGroupId { get; set; }
    }
}
