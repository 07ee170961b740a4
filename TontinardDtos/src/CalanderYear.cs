/*
 * Database entity for one accounting year of a customer: its start and end dates, flags for being
 * current and being closed, and a text label built from the date range.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class CalanderYear
    {
        [Key]
        public int CalanderYearId { get; set; }

        [Required]
        public bool IsCurrent { get; set; }

        [Required]
        public bool IsClose { get; set; }

        [Required]
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime StartDate { get; set; }

        [Required]
        [Column(TypeName = "datetime2")]
        public DateTime EndDate { get; set; }
        /// <summary>
        /// In the dd/MM/yyyy format the slash is the current culture's date separator, so this
        /// label follows the culture, unlike the fixed dots of CashFlowDateDisplay.
        /// </summary>
        public virtual string CalanderYearDisplay
        {
            get
            {
                return $"{StartDate.ToString("dd/MM/yyyy")} - {EndDate.ToString("dd/MM/yyyy")}";
            }
        }

    }

}
