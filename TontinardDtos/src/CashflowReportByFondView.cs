/*
 * Report row with a group name and its total amount, shown as the total followed directly by the
 * currency text.
 */
namespace TontinardDtos
{
    public class CashflowReportByFondView
    {
        public string Name { get; set; }
        public decimal TotalAmount { get; set; }
        public virtual string Currency { get; set; }

        public virtual string AmountDisplay
        {
            get
            {
                return $"{TotalAmount}{Currency}";
            }
        }
    }
}
