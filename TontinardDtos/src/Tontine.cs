/*
 * Entity for a tontine, described for the database through data annotations. It holds a
 * contribution, an optional sanction percent or amount, a start and end date, and several flags.
 * It also has required keys to its type, its customer and its frequency, with matching
 * navigations, plus collections of rounds and participants. Column attributes fix the SQL types at
 * decimal(18,2) and datetime2.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class Tontine
    {
        [Key]
        public int TontineId { get; set; }

        /// <summary>
        /// Required rejects null and, by default, empty or whitespace-only strings; MinLength(3)
        /// then needs at least three characters.
        /// </summary>
        [Required]
        [MinLength(3)]
        public string TontineName { get; set; }

        [Required]
        public int TontineTypeId { get; set; }


        public TontineType TontineType { get; set; }

        [Required]
        public int CustomerId { get; set; }

        public Customer Customer { get; set; }

        [Required]
        [MinLength(1)]
        public string PaymentMode { get; set; }

       

        public string OwnerName { get; set; }
        public string Rules { get; set; }

        /// <summary>
        /// Validation expects digits, then up to two decimals after a dot or a comma, and at most
        /// 10^16; Required on a non-nullable decimal always passes.
        /// </summary>
        [RegularExpression(@"^\d+([.,]\d{0,2})?$")]
        [Range(0, 10000000000000000)]
        [Required]
        [Column(TypeName = "decimal(18,2)")]
        public decimal ContributionAmount { get; set; }

        /// <summary>
        /// Range here compares against doubles, so it allows 0 to 99.99 inclusive. A null value
        /// passes both the pattern and the range, since neither checks a missing value.
        /// </summary>
        [RegularExpression(@"^\d+([.,]\d{0,2})?$")]
        [Range(0.00, 99.99)]
        [Column(TypeName = "decimal(18,2)")]
        public decimal? SanctionByFailurePercent { get; set; }

        [RegularExpression(@"^\d+([.,]\d{0,2})?$")]
        [Range(0, 10000000000000000)]
        [Column(TypeName = "decimal(18,2)")]
        public decimal? SanctionByFailureAmount { get; set; }

        public bool Terminated { get; set; }
        public bool IsPublic { get; set; }

        public bool IsVirtual { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime StartDate { get; set; }
        

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime EndDate { get; set; }

        [Required]
        public int FrequencyId { get; set; }

        public Frequency Frequency { get; set; }

        public bool IsActiv { get; set; }


        /// <summary>
        /// NotMapped keeps this balance out of the table, so it is never loaded from the database
        /// and stays 0 unless code sets it.
        /// </summary>
        [NotMapped]
        public virtual decimal CurrentTontineSoldAmount { get; set; }

        /// <summary>
        /// Neither collection has an initializer, so each is null until loaded or assigned.
        /// </summary>
        public virtual ICollection<TontineRound> TontineRounds { get; set; }
        public virtual ICollection<TontineParticipant> TontineParticipants { get; set; }


    }


}
