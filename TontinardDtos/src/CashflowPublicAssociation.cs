/*
 * Shared column set for an association's cashflows, used by two entities:
 * CashflowPublicAssociation for live rows and CashflowPublicAssociationHist for history rows,
 * which add their own key, the id of the row they copy, an action date and a CrudAction. The base
 * declares no key, so each derived type supplies one. NotMapped members stay out of the table and
 * carry display text; two are computed from stored values, and the others must be set by the code
 * that loads the row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public  class CashflowPublicAssociationBase
    {
        /// <summary>
        /// Accepts digits with at most two decimals after a dot or comma, so 12 and 12,5 pass and
        /// 12.345 fails.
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

        public int? UserId { get; set; }
        public User User { get; set; }

        public TransferTyp TransferTyp { get; set; }

        [Required]
        [MinLength(3)]
        public string TransationReason { get; set; }

        public string Comment { get; set; }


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
        [NotMapped]
        public virtual string Currency { get; set; }
        [NotMapped]
        public virtual string CashFlowDateDisplay
        {
            get
            {
                // Unlike the dd/MM/yyyy labels, the dots here are literal, so the separator does
                // not change with the culture.
                return CashFlowDate.ToString("dd.MM.yyyy");
            }
        }

        [NotMapped]
        public virtual string AmountDisplay
        {
            get
            {
                // No space between amount and currency, so 10.50 with € shows as 10.50€ in a
                // culture that uses a dot.
                return $"{Amount}{Currency}";
            }
        }
        [NotMapped]
        public virtual string CashflowGroupDisplay { get; set; }
        [NotMapped]
        public virtual string TransferTypDisplay { get; set; }
        [NotMapped]
        public virtual string UserFullName { get; set; }
        [NotMapped]
        public virtual string CalanderYearDisplay { get; set; }
    }

    public class CashflowPublicAssociation  : CashflowPublicAssociationBase
    {
        [Key]
        public int CashflowPublicAssociationId { get; set; }

        
    }

    public class CashflowPublicAssociationHist : CashflowPublicAssociationBase
    {
        [Key]
        public int CashflowPublicAssociationHistId { get; set; }
        public int CashflowPublicAssociationId { get; set; }
        
        public DateTime ActionDate { get; set; }

        public CrudAction Action { get; set; }
    }
}
