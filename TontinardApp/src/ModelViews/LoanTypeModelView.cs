using TontinardDtos;

namespace TontinardApp.ModelViews
{
    /// <summary>
    /// A loan type as a row of the loan type grid.
    /// </summary>
    public class LoanTypeModelView : LoanType
    {
    }
}
