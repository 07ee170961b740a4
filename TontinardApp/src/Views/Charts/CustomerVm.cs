/*
 * Plain data holders for charts: one amount per month and year with a display label, and a named
 * group with a formatted amount.
 */
namespace TontinardApp.Views.Charts
{
    public class CustomerVm
    {
        public int Month { get; set; }
        public int Year { get; set; }
        public string DisplayLabel { get; set; }
        public decimal Amount { get; set; }
    }

    public class CashflowGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string AmountWithCurrency { get; set; }
    }
}
