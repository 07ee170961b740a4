/*
 * Database entity for a loan given to a user of a customer in an accounting year: amount,
 * repayment amount, reason, deadline, a completion flag and audit fields. CashflowId is a required
 * plain id with no navigation property, and RepaymentAmount is stored in its own column rather
 * than computed here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public  class Loan
    {
        [Key]
        public int LoanId { get; set; }

        [Required]
        public int CashflowId { get; set; }

        [Required]
        public int CalanderYearId { get; set; }
        public CalanderYear CalanderYear { get; set; }

        /// <summary>
        /// Amount and RepaymentAmount each accept at most two decimals and values from 0 to 1e16.
        /// </summary>
        [RegularExpression(@"^\d+([.,]\d{0,2})?$")]
        [Range(0d, 1e+16)]
        [Required]
        [Column(TypeName = "decimal(18,2)")]
        public decimal Amount { get; set; }

        [RegularExpression(@"^\d+([.,]\d{0,2})?$")]
        [Range(0d, 1e+16)]
        [Required]
        [Column(TypeName = "decimal(18,2)")]
        public decimal RepaymentAmount { get; set; }

        [Required]
        [MinLength(3)]
        public string Reason { get; set; }

        [Required]
        public int UserId { get; set; }
        public User User { get; set; }

        [Required]
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public bool RepaymentComplete { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime RepaymentDeadline { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime CreationDate { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime ModificationDate { get; set; }

        /// <summary>
        /// Unlike Cashflow, this entity requires its audit names to have at least three characters.
        /// </summary>
        [Required]
        [MinLength(3)]
        public string ModifiedBy { get; set; }

        [Required]
        [MinLength(3)]
        public string CreatedBy { get; set; }

    }
}
