/*
 * Report row with a monthly total, a month/year label and an amount label.
 */
using System.ComponentModel.DataAnnotations;

namespace TontinardDtos
{
    public class LastMonthsReportView
    {
        public decimal  TotalAmount { get; set; }
        public int Year { get; set; }

        public int Month { get; set; }

        public string Label {
            get {
                // Month is not zero-padded, so month 3 prints as 3/ followed by the year.
                return $"{Month}/{Year}";
            }
        }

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
