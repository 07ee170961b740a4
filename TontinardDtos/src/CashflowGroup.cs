/*
 * Database entity for a customer's cashflow group, the group that cashflows point to through
 * CashflowGroupId, with a name and description of at least three characters, an active flag and
 * two system flags.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class CashflowGroup
    {
        [Key]
        public int CashflowGroupId { get; set; }

        [Required]
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }

        [Required]
        [MinLength(3)]
        public string Name { get; set; }

        [Required]
        [MinLength(3)]
        public  string Description { get; set; }

        public bool IsActiv { get; set; }

        public bool IsSystemSanctionFond { get; set; }
        public bool IsSystemMemberFees { get; set; }
    }
}
