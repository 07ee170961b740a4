/*
 * Describes a kind of transaction with a name, a description, a transfer direction, an active
 * flag, three system flags and an optional customer key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class TransactionTyp
    {
        [Key]
        public int TransactionTypId { get; set; }

        [Required]
        [MinLength(3)]
        public string Name { get; set; }

        [Required]
        [MinLength(3)]
        public string Description { get; set; }

        /// <summary>
        /// This property stores the enum, while TransferType is the navigation to the lookup row
        /// keyed by that same enum.
        /// </summary>
        [Required]
        public TransferTyp TransferTypeId { get; set; }
        public TransferType TransferType { get; set; }
        public bool IsSystem { get; set; }
        public bool IsSystemSanction { get; set; }
        public bool IsSystemMemberFees { get; set; }
        public bool IsActiv { get; set; }
        public int? CustomerId { get; set; }
        public Customer Customer { get; set; }



    }

}
