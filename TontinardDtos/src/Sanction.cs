/*
 * Holds a stored penalty on one member of a customer in one fiscal year, with its booking date,
 * payment deadline, payment state and optional links to the loan or tontine behind it. Money
 * fields follow the same non-negative, two-decimal rules as the other entities.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    /// <summary>
    /// A penalty on a member; it may come from a loan or a tontine.
    /// </summary>
    public  class Sanction
    {
        [Key]
        public int SanctionId { get; set; }

        /// <summary>
        /// CustomerId has no navigation property here, unlike UserId and CalanderYearId.
        /// </summary>
        [Required]
        public int CustomerId { get; set; }

        [Required]
        public int UserId { get; set; }
        public User User { get; set; }

        [Required]
        public int CalanderYearId { get; set; }
        public CalanderYear CalanderYear { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime SanctionDate { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime PaymentDeadline { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime ModificationDate { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// IsPaymentCompleted is stored as a flag; nothing here derives it from AmountRefunded
        /// reaching Amount.
        /// </summary>
        public bool IsPaymentCompleted { get; set; }
        public bool IsActiv { get; set; }

        /// <summary>
        /// LoanId and TontineId are both nullable, so a penalty may have either, both or neither
        /// cause set.
        /// </summary>
        public int? LoanId { get; set; }
        public Loan Loan { get; set; }

        public int? TontineId { get; set; }
        public Tontine Tontine { get; set; }

        /// <summary>
        /// AmountRefunded is what has been paid so far; Amount is the full penalty.
        /// </summary>
        [RegularExpression(@"^\d+([.,]\d{0,2})?$")]
        [Range(0d, 1e+16)]
        [Column(TypeName = "decimal(18,2)")]
        public decimal AmountRefunded { get; set; }

        /// <summary>
        /// Reason has no Required or MinLength, unlike Loan.Reason, so it may be null.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// The pattern caps decimals at two, e.g. 12.50 passes but 12.505 fails.
        /// </summary>
        [RegularExpression(@"^\d+([.,]\d{0,2})?$")]
        [Range(0d, 1e+16)]
        [Required]
        [Column(TypeName = "decimal(18,2)")]
        public decimal Amount { get; set; }
    }
}
