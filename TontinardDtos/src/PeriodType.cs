/*
 * Lookup entity whose key is a PeriodTyp value, paired with a required description.
 */
using System.ComponentModel.DataAnnotations;

namespace TontinardDtos
{
    public class PeriodType
    {
        [Key]
        public PeriodTyp PeriodTypeId { get; set; }

        [Required]
        public string Description { get; set; }
    }
}
