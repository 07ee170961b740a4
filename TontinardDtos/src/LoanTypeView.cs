/*
 * LoanType with an added display text that the caller sets.
 */
namespace TontinardDtos
{
    public class LoanTypeView : LoanType
    {
        public virtual string LoanTypeDisplay { get; set; }
    }
}
