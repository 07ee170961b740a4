/*
 * One scheduled meeting of a tontine, with a date, a time, a place, a done flag, a receiver and
 * its cashflow entries, linked to the tontine by a required key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TontinardDtos
{
    public class TontineRound
    {
        [Key]
        public int TontineRoundId { get; set; }
        public DateTime Day { get; set; }
        public TimeSpan TimeOfDay { get; set; }
        public string Location { get; set; }
        public bool Done { get; set; }

        public string Receiver { get; set; }
        public string TontineRoundWinners { get; set; }

        public int? ReceiverMemberShipId { get; set; }
        

        [NotMapped]
        public virtual string DayTimeDisplay { get => $"{Day.Date.ToString("dd/MM/yyyy")} {TimeOfDay.ToString("hh\\:mm\\:ss")}"; }

        [Required]
        public int TontineId { get; set; }
        

        public Tontine Tontine { get; set; }

        public virtual ICollection<TontineRoundCashflow> TontineRoundCashflows { get; set; }
    }


}
