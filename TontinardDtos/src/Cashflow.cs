/*
 * Database entity for one money movement of a customer: amount, accounting year, cashflow group,
 * optional user, transfer type, reason and dates, plus audit fields for who created and last
 * changed it. Loan and tontine links are plain nullable ids, while the sanction link also has a
 * navigation property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class Cashflow
    {
        [Key]
        public int CashflowId { get; set; }

        /// <summary>
        /// The pattern takes a whole number or at most two decimals after a dot or a comma, as
        /// the culture writes it; decimal(18,2) stores two places.
        /// </summary>
        [RegularExpression(@"^\d+([.,]\d{0,2})?$")]
        [Range(0d, 1e+16)]
        [Column(TypeName = "decimal(18,2)")]
        public decimal Amount { get; set; }

        [Required]
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }

        [Required]
        public int CalanderYearId { get; set; }
        public CalanderYear CalanderYear { get; set; }

        [Required]
        public int CashflowGroupId { get; set; }
        public CashflowGroup CashflowGroup { get; set; }

        /// <summary>
        /// UserId is nullable, so a cashflow does not have to belong to a member.
        /// </summary>
        public int? UserId { get; set; }
        public User User { get; set; }

        public TransferTyp TransferTyp { get; set; }

        /// <summary>
        /// MinLength(3) rejects reasons of one or two characters, and Required also rejects null
        /// and, by default, empty or whitespace-only text.
        /// </summary>
        [Required]
        [MinLength(3)]
        public string TransationReason { get; set; }

        public string Comment { get; set; }

        public int? LoanId { get; set; }
        public int? SanctionId { get; set; }
        public Sanction Sanction { get; set; }

        public int? TontineId { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime CashFlowDate { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime CreationDate { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime ModificationDate { get; set; }

        [Required]
        public string ModifiedBy { get; set; }

        [Required]
        public string CreatedBy { get; set; }

    }
}
