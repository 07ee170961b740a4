/*
 * Lookup row for a kind of tontine: a key, a required code of at least one character and a
 * description of at least three.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class TontineType
    {
        [Key]
        public int TontineTypeId { get; set; }

        [Required]
        [MinLength(1)]
        public string TontineTypeCode { get; set; }

        [Required]
        [MinLength(3)]
        public string Description { get; set; }
    }
}
