/*
 * Join entity linking one user to one customer, with IsAdmin stored per link, so a user can be an
 * admin for one customer and not for another.
 */
using System.ComponentModel.DataAnnotations;

namespace TontinardDtos
{
    public class CustomerUserMapping
    {
        [Key]
        public int CustomerUserMappingId { get; set; }

        public bool IsAdmin { get; set; }

        [Required]
        public int UserId { get; set; }
        public User User { get; set; }

        [Required]
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        
    }
}
