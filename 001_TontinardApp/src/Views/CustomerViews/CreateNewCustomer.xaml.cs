using log4net.Repository.Hierarchy;
using System.Transactions;
using System.Windows;
using TontinardApp.TontinardMessageBox;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.CustomerViews
{
    /// <summary>
    /// Immutable options passed to the group dialog; CustomerId 0 is used when creating a new
    /// group.
    /// </summary>
    public class CustormerPageRequestData
    {
        public readonly int UserId;
        public readonly int CustomerId;
        public readonly bool IsEditModus;

        public readonly bool IsSuperAdmin;

        /// <summary>
        /// Edit mode is optional and defaults to false, which is create mode.
        /// </summary>
        public CustormerPageRequestData(int userId, bool isSuperAmin, int customerId, bool isEditModus = false)
        {
            UserId = userId;
            CustomerId = customerId;
            IsEditModus = isEditModus;

            IsSuperAdmin = isSuperAmin;
        }
    }
}
