/*
 * Settings object passed to TransactionCrudView that sets the transfer type, the transaction-kind
 * flags, the title, member scope and customer.
 */
using TontinardDtos;

namespace TontinardApp.Views.CashlowViews
{
    public class TransactionRequestData
    {
        public TransferTyp RequestTransferTyp { get; set; }
        public bool IsPayInOut { get; set; }
        public bool IsSanction { get; set; }
        public bool IsLoan { get; set; }
        public string FormTitle { get; set; }
        public bool ForMembers { get; set; }
        public int CustomerId { get; set; }
    }
}
