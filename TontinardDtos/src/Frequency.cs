/*
 * Entity for a frequency with a name and a code; the one-letter codes in TontinardModelUtils
 * satisfy MinLength(1).
 */
using System.ComponentModel.DataAnnotations;

namespace TontinardDtos
{
    public class Frequency
    {
        [Key]
        public int FrequencyId { get; set; }

        [Required]
        [MinLength(3)]
        public string FrequencyName { get; set; }

        [Required]
        [MinLength(1)]
        public string FrequencyCode { get; set; }

    }
}
