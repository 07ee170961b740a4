/*
 * Entity for a currency with a description of at least three characters, a code of at least one
 * character, and an IsDefault flag.
 */
using System.ComponentModel.DataAnnotations;

namespace TontinardDtos
{
    public class Currency
    {
        [Key]
        public int CurrencyId { get; set; }

        [Required]
        [MinLength(3)]
        public string Description { get; set; }

        [Required]
        [MinLength(1)]
        public string Code { get; set; }
        public bool IsDefault { get; set; }
    }
}
