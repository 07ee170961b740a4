using TontinardDtos;

namespace TontinardApp.ModelViews
{
    /// <summary>
    /// A transaction type as a row of the transaction type grid.
    /// </summary>
    public class TransactionTypViewModel : TransactionTyp
    {
    }
}
