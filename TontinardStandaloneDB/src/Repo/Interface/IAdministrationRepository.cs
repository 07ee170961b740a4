/*
 * Declares the administration operations the application runs against the store: the global
 * configuration, user roles per customer, users and credentials, customers and their user
 * mappings, the lookup lists, and per-customer transaction types, cashflow groups, loan types and
 * report archives. Most members are keyed by the integer ids of those records.
 */
using System;
using System.Collections.Generic;
using TontinardDtos;

namespace TontinardStandaloneDB.Repo.Interface
{
    /// <summary>
    /// Role levels returned by GetUserRole and GetAdminOrSuperAdminForAnyGroup.
    /// </summary>
    public enum UserRole
    {
        SUPERADMIN,
        GROUPADMIN,
        NONE
    }
    
    
    public interface IAdministrationRepository
    {
        //Global App Configuration
        GlobalAppConfiguration GetGlobalAppConfiguration();
        /// <summary>
        /// MyDbContextSeeder writes a single GlobalAppConfiguration row on first start, holding the
        /// device id, the license end and the archive settings.
        /// </summary>
        void UpdateGlobalAppConfiguration(GlobalAppConfiguration globalAppConfiguration);


        //Rights Administration
        //This function is to be used in the view managing Rights in each Customer with ADMIN role
        UserRole GetUserRole(int customerId, int userId);
        //This function is to be used to check if the currentLoggedIn user has ADMIN role in any or one of his group - 
        // the role will be checked in any Customer in which the Admin member is
        UserRole GetAdminOrSuperAdminForAnyGroup(int userId);
        //Setting User Role via the specified Customer Mapping, this a function Duplicate of Add user to a Customer
        void SetUserRole(CustomerUserMapping customerUserMapping);





        //User
        User IsValidateCredentials(string login, string password);

        /// <summary>
        /// The superadmin seed stores its password as a ModelUtils.MD5Hash value, not plain text;
        /// IsDUmmyUserPassword takes only a user id.
        /// </summary>
        void ChangeUserPassword(int UserId, string newPassword);

        bool IsDUmmyUserPassword(int UserId);


        //Frequency
        List<Frequency> GetFrequencies();

        //TransferType
        List<TransferType> GetTransferType();

        //PeriodType
        List<PeriodType> GetPeriodTypes();

        //Currency
        List<Currency> GetCurrencies();
        /// <summary>
        /// Currency and the other lookup types listed around it are tables that MyDbContextSeeder
        /// fills on first start when they are empty.
        /// </summary>
        Currency GetCurrency(int inCurrencyId);

        //ContractPack
        List<ContractPack> GetContractPacks();
        ContractPack GetContractPackByCustomer(int CustomerId);

        //CustomerTyp
        CustomerTyp GetCustomerTypByCustomer(int inCustomerId);
        List<CustomerTyp> GetCustomerTyps();
        CustomerTyp GetCustomerTypById(int CustomerTypId);

        //Customer
        List<Customer> GetCustomers(Boolean isSuperAdmin, int UserId);
        Customer GetCustomerById(int CustomerId);
        /// <summary>
        /// Creating a customer also takes its owning User, while deletion and lookup work by id.
        /// </summary>
        void CreateCustomer(Customer inCustomer, User Owner);
        void DeleteCustomer(int inCustomerId);
        void UpdateCustomer(Customer inCustomer);

        //User - PhoneNumber
        User GetUserById(int UserId);
        List<User> GetUsers();
        bool ExistsSuperUserAdmin();
        bool ExistsAnyCustomer();
        void DeleteUser(int UserId);
        void UpdateUser(User user);

        //CustomerUserMapping
        List<CustomerUser> GetCustomersByUser(int UserId);
        List<CustomerUser> GetUsersByCustomer(int CustomerId);
        /// <summary>
        /// Mappings between users and customers are unique per (UserId, CustomerId) in
        /// TontinardSQLiteDBContext, so a pair can be stored only once; lists of them come back as
        /// CustomerUser.
        /// </summary>
        void CreateUserByCustomer(User inUser, int customerId);
        void CreateUser(User inUser);
        void AddUserToCustomer(int userId, int customerId);
        void DeleteCustomerUser(int userId, int customerId);

        //TransactionTyp
        List<TransactionTyp> GetTransactionTypByCustomer(int CustomerId, bool IgnoreSystemTransactionType, bool IgnoreIsSystemSanction);
        /// <summary>
        /// The per-customer lists take extra bool switches for system entries, while create and
        /// update take the entity and delete takes its id.
        /// </summary>
        void CreateTransactionTyp(TransactionTyp inTransactionTyp);
        void UpdateTransactionTyp(TransactionTyp inTransactionTyp);
        void DeleteTransactionTyp(int TransactionTypId);

        //CashflowGroup
        List<CashflowGroup> GetCashflowGroupByCustomer(int CustomerId, bool IgnoreSystemSanctionFond);
        void CreateCashflowGroup(CashflowGroup inCashflowGroup);
        void UpadateCashflowGroup(CashflowGroup inCashflowGroup);
        void DeleteCashflowGroup(int CashflowGroupId);

        //LoanType
        void DeleteLoanType(int LoanTypeId);
        void CreateLoanTyp(LoanType inLoanType);
        void UpdateLoanType(LoanType inLoanType);
        List<LoanType> GetLoanTypeByCustomer(int CustomerId);
        List<LoanTypeView> GetLoanTypeViewByCustomer(int CustomerId);

        //ReportArchiv
        void CreateReport(ReportArchiv reportArchiv);
        /// <summary>
        /// Report archives are listed per customer and deleted by their own id.
        /// </summary>
        List<ReportArchiv> GetReportArchiv(int CustomerId);
        void DeleteReportArchiv(int ReportArchivId);
    }
}
