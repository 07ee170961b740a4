/*
 * Cashflow extended with display names and a currency, so a list can show the member, transfer
 * type, group and a formatted amount.
 */
namespace TontinardDtos
{
    public class CashflowCustomData:Cashflow
    {
        public string UserFullName { get; set; }
        public string TransferTypeName { get; set; }
        public string CashflowGroupName { get; set; }

        public string Currency { get; set; }

        public virtual string DisplayAmount
        {
            get
            {
                return $"{Amount} {Currency}";
            }
        }
    }
}
