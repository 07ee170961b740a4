/*
 * Flattened view of a user-to-customer link that carries both display names and no navigation
 * properties.
 */
namespace TontinardDtos
{
    public class CustomerUser
    {
        public int CustomerUserMappingId { get; set; }
        public int UserId { get; set; }
        public int CustomerId { get; set; }

        public string UserFullName { get; set; }
        public string CustomerName { get; set; }

        public virtual bool IsAdmin { get; set; }
    }
}
