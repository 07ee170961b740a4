using System.Runtime.CompilerServices;

namespace TontinardDtos
{
    /// <summary>
    /// Per-user contribution row for a round.
    /// </summary>
    public class TontineRoundParticipantView
    {
        public virtual int TontineId { get; set; }
        public virtual int TontineRountId { get; set; }
        public virtual bool Contributed { get; set; }
        /// <summary>
        /// Yes/no text in French for the Contributed flag.
        /// </summary>
        public virtual string ContributedDisplay { get { return Contributed ? "Oui" : "Non"; } }
        public virtual int TontineRoundCashflowId { get; set; }
        public virtual int UserId { get; set; }
        public virtual decimal Amount { get; set; }
        public virtual string UserFullName { get; set; }
        public virtual string Currenry { get; set; }
        public virtual string DateDisplay { get; set; }
        /// <summary>
        /// Amount followed by Currenry with a space; a null currency leaves a trailing space.
        /// </summary>
        public virtual string AmountDisplay { get { return $"{Amount.ToString()} {Currenry}"; } }
    }

}
