/*
 * Entity recording one stored report file of a customer, with a required file path, report date
 * and description.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class ReportArchiv
    {
        [Key]
        public int ReportArchivId { get; set; }

        [Required]
        public int  CustomerId { get; set; }
        public Customer Customer { get; set; }

        [Required]
        public string ReportFilePath { get; set; }

        [Required]
        public DateTime ReportDate { get; set; }

        [Required]
        public string Description { get; set; }
    }
}
