/*
 * Entity for a contract pack: a code of at least one character, a name, limits on users and data
 * size, and an active flag.
 */
using System.ComponentModel.DataAnnotations;

namespace TontinardDtos
{
    public class ContractPack
    {
        public int ContractPackId { get; set; }

        [Required]
        [MinLength(1)]
        public string Code { get; set; }
        [Required]
        [MinLength(3)]
        public string PackName { get; set; }

        public int MaxUserSize { get; set; }

        public int MaxSizeOfData { get; set; }
        public bool  IsActiv { get; set; }
    }
}
