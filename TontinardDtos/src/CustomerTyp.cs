/*
 * Entity for a customer type with a name, a description, a code of at least one character and an
 * active flag; the codes STD, PAS and SEC are defined in TontinardModelUtils.
 */
using System.ComponentModel.DataAnnotations;

namespace TontinardDtos
{
    public class CustomerTyp
    {
        [Key]
        public int CustomerTypId { get; set; }

        [Required]
        [MinLength(3)]
        public string Name { get; set; }

        [Required]
        [MinLength(3)]
        public string Description { get; set; }

        [Required]
        [MinLength(1)]
        public string Code { get; set; }
        public bool IsActiv { get; set; }

    }
}
