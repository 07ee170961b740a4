/*
 * Flat read model of one participant in one round. It combines ids, whether they contributed, the
 * amount, their name, a currency and a preformatted date, and its display getters derive text from
 * these raw values.
 */
using System.Runtime.CompilerServices;

namespace TontinardDtos
{
    public class TontineRoundParticipantView
    {
        public virtual int TontineId { get; set; }
        public virtual int TontineRoundId { get; set; }
        public virtual bool Contributed { get; set; }
        /// <summary>
        /// Shows the flag as French yes or no text.
        /// </summary>
        public virtual string ContributedDisplay { get { return Contributed ? "Oui" : "Non"; } }
        public virtual int TontineRoundCashflowId { get; set; }
        public virtual int UserId { get; set; }
        /// <summary>
        /// Amount.ToString in the display getter uses the current culture, so the decimal separator
        /// varies by culture.
        /// </summary>
        public virtual decimal Amount { get; set; }
        public virtual string UserFullName { get; set; }
        public virtual string Currency { get; set; }
        public virtual string DateDisplay { get; set; }
        /// <summary>
        /// Amount followed by Currency with a space; a null currency leaves a trailing space.
        /// </summary>
        public virtual string AmountDisplay { get { return $"{Amount.ToString()} {Currency}"; } }
    }

}
