namespace TontinardApp.Views.AdministrationViews
{
    /// <summary>
    /// The tab AccountingConfiguration opens on.
    /// </summary>
    public enum AdministrationTabType
    {
        LoanTypeItem,
        TransactionTypItem,
        FondItem,
        ChangePasswordItem,
        UsersItem,
        GlobalAppConfigurationItem
    }
}
