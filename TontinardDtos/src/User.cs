/*
 * Account of a person with first and last name, login, password, contact fields, an active flag
 * and the id of the user who created it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class User
    {
         
        [Key]
        public int UserId { get; set; }

        public int CreatedByUserId { get; set; }

        [Required]
        [MinLength(3)]
        public string Firstname { get; set; }

        [Required]
        [MinLength(3)]
        public string Lastname { get; set; }
        public bool IsActiv { get; set; }

        [Required]
        [MinLength(3)]
        public string Login { get; set; }

        [Required]
        public string Password { get; set; }
        public string Email { get; set; }
        public string PhoneNumer { get; set; }

        [NotMapped]
        public virtual string UserFullName { get => $"{Lastname} {Firstname}"; }


    }
}
