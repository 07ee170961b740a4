/*
 * Links one user to one tontine through two required foreign keys. It has an amount validated like
 * the tontine's money fields and two display strings kept out of the database.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class TontineParticipant
    {
        [Key]
        public int TontineParticipantId { get; set; }
        [RegularExpression(@"^\d+([.,]\d{0,2})?$")]
        [Range(0, 10000000000000000)]
        public decimal Amount { get; set; }

        [Required]
        public int UserId { get; set; }

        public User User { get; set; }

        /// <summary>
        /// These NotMapped strings are null until code sets them.
        /// </summary>
        [NotMapped]
        public virtual string UserFullName { get; set; }
        
        [NotMapped]
        public virtual string AmountDisplay { get; set; }

        [Required]
        public int TontineId { get; set; }

        public Tontine Tontine { get; set; }
    }


}
