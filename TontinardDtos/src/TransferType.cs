/*
 * Lookup row whose key is a TransferTyp enum value itself, with a required description text.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class TransferType
    {
        [Key]
        public TransferTyp TransferTypeId { get; set; }

        [Required]
        public string Description { get; set; }

    }



}
