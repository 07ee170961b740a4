/*
 * One money movement within a round, tied to a round and a user, with an amount, a reason text, a
 * transfer direction, a cashflow category and a creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class TontineRoundCashflow
    {
        [Key]
        public int TontineRoundCashflowId { get; set; }

        public int TontineRoundId { get; set; }

        public TontineRound TontineRound { get; set; }
        public int UserId { get; set; }
        public User User { get; set; }

        [Required]
        [RegularExpression(@"^\d+([.,]\d{0,2})?$")]
        [Range(0, 10000000000000000)]
        [Column(TypeName = "decimal(18,2)")]
        public decimal Amount { get; set; }

        [Required]
        [MinLength(3)]
        public string TransationReason { get; set; }

        /// <summary>
        /// Required never fails on these non-nullable enums, so an unset value arrives as 0, which
        /// names no member of either enum.
        /// </summary>
        [Required]
        public TransferTyp TransferTyp { get; set; }

        [Required]
        public TontineCashflowType TontineCashflowType { get; set; }


        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime CreationDate { get; set; }


    }
}
