/*
 * Root entity for a customer: its name, contract pack, customer type and currency, plus
 * collections of its tontines, user mappings, cashflows, sanctions and accounting years. The
 * related entities point back here through their CustomerId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TontinardDtos
{
    public class Customer 
    {
        [Key]
        public int CustomerId { get; set; }

        [Required]
        [MinLength(3)]
        public string CustomerName { get; set; }

        public int ContractPackId { get; set; }

        public ContractPack ContractPack { get; set; }


        [Required]
        public int CustomerTypId { get; set; }
        public CustomerTyp CustomerTyp { get; set; }

        [Required]
        public int CurrencyId { get; set; }
        public Currency Currency { get; set; }

        public virtual ICollection<Tontine> Tontines { get; set; }
        /// <summary>
        /// Users reach a customer through CustomerUserMapping rows, and each of those rows also
        /// carries an IsAdmin flag.
        /// </summary>
        public virtual ICollection<CustomerUserMapping> CustomerUsers { get; set; }
        public virtual ICollection<Cashflow> Cashflows { get; set; }

        public virtual ICollection<Sanction> Sanctions { get; set; }

        public virtual ICollection<CalanderYear> CalanderYears { get; set; }
    }
}
