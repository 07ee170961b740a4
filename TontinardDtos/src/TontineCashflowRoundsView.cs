/*
 * Read model for one round's cashflow totals. It holds raw decimals and a currency, and
 * getter-only properties format each amount followed by a space and the currency.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;

namespace TontinardDtos
{
    public class TontineCashflowRoundsView
    {
        public virtual int TontineRoundId { get; set; }
        public virtual string Currency { get; set; }
        public virtual string DateDisplay { get; set; }

        public virtual decimal TotalAmountReceived { get; set; }
        public virtual string TotalAmountReceivedDisplay { get { return $"{TotalAmountReceived.ToString()} {Currency}"; } }
        
        public virtual decimal TotalAmountInterest { get; set; }
        public virtual string TotalAmountInterestDisplay { get { return $"{TotalAmountInterest.ToString()} {Currency}"; } }
        public virtual decimal TotalContributionAwaited { get; set; }

        /// <summary>
        /// The sanctions text is derived, not stored: awaited minus received. For example, 100
        /// awaited and 80 received gives "20 EUR". It turns negative when more was received than
        /// awaited.
        /// </summary>
        public virtual string TotalAmountSanctionsDisplay { get { return $"{(TotalContributionAwaited - TotalAmountReceived).ToString()} {Currency}"; } }

        public virtual string FailedMembers { get; set; }

    }

}
