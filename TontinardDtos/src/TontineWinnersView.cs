/*
 * Read model of a user who received money on a date. It keeps the received and interest amounts
 * raw and formats each with the currency.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;

namespace TontinardDtos
{
    public class TontineWinnersView
    {
        
        public virtual int UserId { get; set; }
        public virtual DateTime Date { get; set; }
        /// <summary>
        /// The '/' in the format is the current culture's date separator, so the output need not
        /// contain slashes.
        /// </summary>
        public virtual string DateDisplay { get { return Date.ToString("dd/MM/yyyy"); } }
        public virtual string UserFullName { get; set; }
        public virtual decimal ReceivedAmount { get; set; }
        public virtual decimal InterestAmount { get; set; }

        public virtual string InterestAmountDisplay { get { return $"{InterestAmount.ToString()} {Currency}"; } }
        public virtual string ReceivedAmountDisplay { get { return $"{ReceivedAmount.ToString()} {Currency}"; } }

        public virtual string Currency { get; set; }


    }


}
