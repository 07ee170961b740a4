/*
 * Entity for a customer's loan type: a short description, a repayment period given as a count and
 * a period unit, an interest rate in percent and an active flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public  class LoanType
    {
        [Key]
        public int LoanTypeId { get; set; }

        [Required]
        [MinLength(3)]
        public string ShortDescription { get; set; }

        [Required]
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }

        [Required]
        public int RepaymentPeriodValue { get; set; }

        [Required]
        public PeriodTyp PeriodTypeId { get; set; }

        public PeriodType PeriodType { get; set; }

        /// <summary>
        /// The rate ranges from 0 to 99.99 with at most two decimals, so 5.25 passes and 100 fails.
        /// </summary>
        [RegularExpression(@"^\d+([.,]\d{0,2})?$")]
        [Range(0d, 99.99)]
        [Column(TypeName = "decimal(18,2)")]
        public decimal InterestRateInPercent { get; set; }
        public bool IsActiv { get; set; }

    }
}
