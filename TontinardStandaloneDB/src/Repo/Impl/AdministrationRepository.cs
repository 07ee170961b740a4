/*
 * Reads and writes the administration data behind the app through Entity Framework Core:
 * customers, their users and user mappings, transaction types, cashflow groups, loan types, report
 * archives and read-only lookup lists. Every method builds its own ApplicationDbContextFactory and
 * context from the stored argument array and disposes both on return, so no tracked entities carry
 * over between calls. Incoming entities are attached by setting their entry state, and the
 * multi-step methods wrap their saves in one database transaction. CreateCustomer seeds the system
 * rows a new customer needs, and DeleteCustomer removes dependent rows before the customer row.
 * The role methods combine the superadmin login constant with the IsAdmin flag on customer-user
 * mappings.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using TontinardDtos;
using TontinardStandaloneDB.CustomDbContext;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardStandaloneDB.Repo.Impl
{
    /// <summary>
    /// Stateless apart from the constructor argument, so one instance can serve many calls, each on
    /// a fresh context.
    /// </summary>
    public class AdministrationRepository : IAdministrationRepository
    {
        /// <summary>
        /// Holds the connection string as the only element of the argument array that is passed
        /// unchanged to every CreateDbContext call; it is set once in the constructor.
        /// </summary>
        private readonly string[] args;
        public AdministrationRepository(string sqliteDatabaseConnectionString)
        {
            // Null and empty strings are rejected here, but a whitespace-only string passes this
            // check.
            if (string.IsNullOrEmpty(sqliteDatabaseConnectionString))
            {
                throw new ArgumentNullException("ConnectionString should not be null");
            }
            args = new string[] { sqliteDatabaseConnectionString };
        }

        /// <summary>
        /// Seeds a new customer inside one transaction: the customer, its first calendar year, the
        /// sanction cashflow group, the sanction-payment and standard deposit transaction types,
        /// member-fee rows for one customer type, the standard withdrawal type, the owner if new,
        /// and an admin mapping for the owner. An exception before Commit leaves the transaction
        /// uncommitted, so the disposed transaction rolls all of these rows back together.
        /// </summary>
        public void CreateCustomer(Customer inCustomer, User Owner)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // Saving straight after the Add fills in inCustomer.CustomerId when the key is
                // store-generated; every following row reads that id, so this save must stay
                // before them.
                db.Customers.Add(inCustomer);
                db.SaveChanges();

                //Erstellung des Kalanderjahrs
                db.CalanderYears.Add(new CalanderYear
                {
                    CustomerId = inCustomer.CustomerId,
                    StartDate = DateTime.Now.Date,
                    EndDate = new DateTime(DateTime.Now.Year, 12, 31),
                    IsCurrent = true
                });
                // The first calendar year only covers the rest of the current year and is marked
                // current. A customer created on 15 March gets 15 March to 31 December; one
                // created on 31 December gets a single-day year.
                db.SaveChanges();

                //Create system sanction CashflowGroup
                db.CashflowGroups.Add(
                    new CashflowGroup
                    {
                        CustomerId = inCustomer.CustomerId,
                        Name = "Sanctions payées",
                        IsActiv = true,
                        IsSystemSanctionFond = true,
                        Description = "Caisse des sanctions payées"
                    }
                ); db.SaveChanges();

                //Erstellung des Versiement für die Bezahlung des sanction
                db.TransactionTyps.Add(new TransactionTyp
                {
                    CustomerId = inCustomer.CustomerId,
                    Name = "Paiement de la sanction",
                    IsActiv = true,
                    IsSystem = true,
                    IsSystemSanction = true,
                    Description = "Paiement des sanctions",
                    TransferTypeId = TransferTyp.I
                });
                // The sanction-payment type is the only seeded type with IsSystemSanction set,
                // which is the flag GetTransactionTypByCustomer filters on; like the deposit below
                // it is an incoming transfer (TransferTyp.I).
                db.SaveChanges();

                //Erstellung des standart Versiements
                db.TransactionTyps.Add(new TransactionTyp
                {
                    CustomerId = inCustomer.CustomerId,
                    Name = "Versement standard",
                    IsActiv = true,
                    IsSystem = true,
                    IsSystemSanction = false,
                    Description = "Versement standard",
                    TransferTypeId = TransferTyp.I
                });
                db.SaveChanges();

                // Member-fee rows are only created when the customer's type has the code
                // TontinardModelUtils.CustomerTypPAS. The type is looked up by
                // inCustomer.CustomerTypId through Find, which may return an entity the context
                // already tracks without querying the database.
                if (db.CustomerTyps.Find(inCustomer.CustomerTypId).Code == TontinardModelUtils.CustomerTypPAS)
                {
                    // The member-fee transaction type and the cashflow group added next both carry
                    // IsSystemMemberFees, so the two can be matched with each other.
                    db.TransactionTyps.Add(new TransactionTyp
                    {
                        CustomerId = inCustomer.CustomerId,
                        Name = "Paiement des frais de membres",
                        IsActiv = true,
                        IsSystem = true,
                        IsSystemSanction = false,
                        IsSystemMemberFees = true,
                        Description = "Versement pour le paiement des frais de membres",
                        TransferTypeId = TransferTyp.I
                    });
                    db.SaveChanges();

                    db.CashflowGroups.Add(
                       new CashflowGroup
                       {
                           CustomerId = inCustomer.CustomerId,
                           Name = "Frais de membre",
                           IsActiv = true,
                           IsSystemSanctionFond = false,
                           IsSystemMemberFees = true,
                           Description = "Frais de membre"
                       }
                    );

                    db.SaveChanges();
                }

                //Erstellung des standart Wieder-aufbuchungen
                db.TransactionTyps.Add(new TransactionTyp
                {
                    IsSystemSanction = false,
                    CustomerId = inCustomer.CustomerId,
                    Name = "Retrait standard",
                    IsActiv = true,
                    IsSystem = true,
                    Description = "Retrait standard",
                    TransferTypeId = TransferTyp.O
                });
                // Withdrawal is the only seeded type with the outgoing transfer type
                // TransferTyp.O; every seeded type has IsSystem set.
                db.SaveChanges();

                // An owner with a non-positive UserId counts as new. Its password is hashed in
                // place on the caller's object and the user is inserted, and this save gives it
                // the UserId the mapping needs. An existing owner is not written and is only
                // mapped.
                if (Owner.UserId <= 0)
                {
                    Owner.Password = ModelUtils.MD5Hash(Owner.Password);
                    db.Users.Add(Owner);
                    db.SaveChanges();
                }


                //Erstellung der CustomerUserMapping
                db.CustomerUserMappings.Add(new CustomerUserMapping
                {
                    CustomerId = inCustomer.CustomerId,
                    UserId = Owner.UserId,
                    IsAdmin = true
                });
                // IsAdmin true makes the owner a group admin of the new customer, which is what
                // GetUserRole and GetCustomers look for.
                db.SaveChanges();
                // None of the earlier SaveChanges calls become permanent until this commit.
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // The exception is rethrown after the using scope has already abandoned the
                // uncommitted transaction.
                throw ex;
            }
        }

        public void CreateTransactionTyp(TransactionTyp inTransactionTyp)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Marking the entry Added inserts the object as given, so its CustomerId and flags
            // must already be set by the caller.
            db.Entry(inTransactionTyp).State = EntityState.Added; db.SaveChanges();
        }

        /// <summary>
        /// Hashes the password on the passed object and inserts the user only when no row has the
        /// same UserId. When one exists, nothing is tracked and SaveChanges writes nothing, but the
        /// caller's object still holds the hash.
        /// </summary>
        public void CreateUser(User inUser)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            inUser.Password = ModelUtils.MD5Hash(inUser.Password);
            if (!db.Users.Any(u => u.UserId == inUser.UserId))
            {
                db.Entry(inUser).State = EntityState.Added;
            }
            db.SaveChanges();
        }

        /// <summary>
        /// Inserts the user and a non-admin mapping to customerId in one transaction. The first
        /// save supplies the UserId that the mapping uses, and a failure in either step commits
        /// neither.
        /// </summary>
        public void CreateUserByCustomer(User inUser, int customerId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            using var transaction = db.Database.BeginTransaction();
            try
            {
                inUser.Password = ModelUtils.MD5Hash(inUser.Password);
                db.Users.Add(inUser);
                db.SaveChanges();

                db.CustomerUserMappings.Add(new CustomerUserMapping
                {
                    CustomerId = customerId,
                    UserId = inUser.UserId,
                    IsAdmin = false
                });
                db.SaveChanges();
                transaction.Commit();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public void AddUserToCustomer(int userId, int customerId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // IsAdmin is not set here, so the mapping gets whatever default the entity type gives
            // it. This method does not check whether the same user-customer pair already exists.
            var temp = new CustomerUserMapping() { UserId = userId, CustomerId = customerId };
            db.Entry(temp).State = EntityState.Added; db.SaveChanges();
        }

        public void DeleteCustomerUser(int userId, int customerId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Only the first mapping for the pair is removed; if the pair was mapped more than
            // once, the others remain.
            var temp = db.CustomerUserMappings.FirstOrDefault(t => t.CustomerId == customerId && t.UserId == userId);
            db.Entry(temp).State = EntityState.Deleted; db.SaveChanges();
        }

        /// <summary>
        /// Removes a customer's calendar years, cashflow groups, transaction types and user
        /// mappings, then the customer itself, all in one transaction. Each set is saved before the
        /// next so that the customer row is deleted after the rows that reference it.
        /// </summary>
        public void DeleteCustomer(int inCustomerId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // The Where query is not run here; RemoveRange enumerates it, loading the matching
                // rows so they can be marked Deleted.
                var calanderYearList = db.CalanderYears.Where(c => c.CustomerId == inCustomerId);
                db.CalanderYears.RemoveRange(calanderYearList);
                db.SaveChanges();

                var cashflowGroupList = db.CashflowGroups.Where(c => c.CustomerId == inCustomerId);
                db.CashflowGroups.RemoveRange(cashflowGroupList);
                db.SaveChanges();

                var transactionTypList = db.TransactionTyps.Where(c => c.CustomerId == inCustomerId);
                db.TransactionTyps.RemoveRange(transactionTypList);
                db.SaveChanges();

                var customerUserMappingList = db.CustomerUserMappings.Where(c => c.CustomerId == inCustomerId);
                db.CustomerUserMappings.RemoveRange(customerUserMappingList);
                db.SaveChanges();

                var customerList = db.Customers.FirstOrDefault(t => t.CustomerId == inCustomerId);
                // The single customer goes through RemoveRange's params overload as a one-element
                // range.
                db.Customers.RemoveRange(customerList); db.SaveChanges();
                transaction.Commit();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void DeleteTransactionTyp(int TransactionTypId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            var temp = db.TransactionTyps.FirstOrDefault(t => t.TransactionTypId == TransactionTypId);
            db.Entry(temp).State = EntityState.Deleted; db.SaveChanges();
        }

        public void DeleteUser(int UserId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            var temp = db.Users.FirstOrDefault(t => t.UserId == UserId);
            db.Entry(temp).State = EntityState.Deleted; db.SaveChanges();
        }

        public bool ExistsAnyCustomer()
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Looks for any customer with a positive key, so it returns false on an empty table.
            return db.Customers.Any(entity => entity.CustomerId > 0);
        }

        public bool ExistsSuperUserAdmin()
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Looks for the superadmin by its fixed login constant only; no other field is
            // checked.
            return db.Users.Any(entity => entity.Login == TontinardModelUtils.SUPERADMIN_USER_LOGIN);
        }

        public GlobalAppConfiguration GetGlobalAppConfiguration()
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Returns the first configuration row with a positive id, or null when there is none.
            return db.GlobalAppConfigurations.FirstOrDefault(t => t.GlobalAppConfigurationId > 0);
        }

        public List<ContractPack> GetContractPacks()
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            return db.ContractPacks.Where(entry => entry.ContractPackId > 0).ToList();
        }

        public ContractPack GetContractPackByCustomer(int CustomerId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Inner join through Customer.ContractPackId, so the result is null when the customer
            // does not exist or its pack id matches no pack.
            return (from cust in db.Customers
                    join pack in db.ContractPacks on cust.ContractPackId equals pack.ContractPackId
                    where cust.CustomerId == CustomerId
                    select pack).FirstOrDefault();
        }

        public List<Frequency> GetFrequencies()
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            return db.Frequencies.Where(entry => entry.FrequencyId > 0).ToList();
        }
        public List<Currency> GetCurrencies()
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            return db.Currencies.Where(entry => entry.CurrencyId > 0).ToList();
        }

        public Currency GetCurrency(int inCurrencyId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            return db.Currencies.FirstOrDefault(t => t.CurrencyId == inCurrencyId);
        }
        public Customer GetCustomerById(int CustomerId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            return db.Customers.FirstOrDefault(t => t.CustomerId == CustomerId);
        }

        /// <summary>
        /// A superadmin gets every customer with a positive id. Any other user only gets customers
        /// where one of their mappings has IsAdmin set, so plain member mappings are left out; a
        /// customer appears once for each matching admin mapping.
        /// </summary>
        public List<Customer> GetCustomers(bool isSuperAdmin, int UserId)
        {
            using var factory = new ApplicationDbContextFactory();
            if (isSuperAdmin)
            {
                using var db = factory.CreateDbContext(args);
                return db.Customers.Where(cust => cust.CustomerId > 0).ToList();
            }

            using var db2 = factory.CreateDbContext(args);

            return (from cust in db2.Customers
                    join mapUsers in db2.CustomerUserMappings on cust.CustomerId equals mapUsers.CustomerId
                    where mapUsers.UserId == UserId && mapUsers.IsAdmin
                    select cust).ToList();
        }

        public CustomerTyp GetCustomerTypByCustomer(int inCustomerId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Picks the customer type that the given customer refers to through a correlated Any
            // subquery; null when the customer is missing.
            return db.CustomerTyps.FirstOrDefault(t => db.Customers.Any(c => c.CustomerId == inCustomerId && c.CustomerTypId == t.CustomerTypId));
        }

        public List<CustomerTyp> GetCustomerTyps()
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Only active types with a positive id are offered.
            return db.CustomerTyps.Where(entry => entry.CustomerTypId > 0 && entry.IsActiv).ToList();
        }

        public List<TransactionTyp> GetTransactionTypByCustomer(int CustomerId, bool IgnoreSystemTransactionType, bool IgnoreIsSystemSanction)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Each flag reduces to "flag off, or the row lacks that property". For a customer
            // seeded by CreateCustomer, (true, false) returns none of the seeded types, because
            // all of them are IsSystem. (false, true) returns all of them except the sanction
            // payment. (false, false) returns every type of the customer.
            return db.TransactionTyps.Where(entry => entry.CustomerId == CustomerId
            && (!IgnoreSystemTransactionType || (IgnoreSystemTransactionType && !entry.IsSystem))
            && (!IgnoreIsSystemSanction || (IgnoreIsSystemSanction && !entry.IsSystemSanction))
            ).ToList();
        }
        public User GetUserById(int UserId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            return db.Users.FirstOrDefault(t => t.UserId == UserId);
        }

        public List<User> GetUsers()
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // The superadmin account and rows with a non-positive id are left out of the user
            // list.
            return db.Users.Where(entry => entry.UserId > 0 && entry.Login != TontinardModelUtils.SUPERADMIN_USER_LOGIN).ToList();
        }
        public List<CustomerUser> GetCustomersByUser(int UserId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // All joins are inner, so a mapping whose user or customer row is missing is dropped.
            // UserFullName is Firstname, one space, then Lastname.
            return (from user in db.Users
                    join custMapp in db.CustomerUserMappings on user.UserId equals custMapp.UserId
                    where user.UserId == UserId
                    join cust in db.Customers on custMapp.CustomerId equals cust.CustomerId
                    select new CustomerUser
                    {
                        CustomerUserMappingId = custMapp.CustomerUserMappingId,
                        CustomerId = custMapp.CustomerId,
                        CustomerName = cust.CustomerName,
                        UserId = custMapp.UserId,
                        UserFullName = user.Firstname + " " + user.Lastname,
                        IsAdmin = custMapp.IsAdmin
                    }).ToList();
        }
        public List<CustomerUser> GetUsersByCustomer(int CustomerId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Mirror of GetCustomersByUser keyed by customer, producing the same CustomerUser
            // shape with the same inner-join and full-name rules.
            return (from cust in db.Customers
                    join custMapp in db.CustomerUserMappings on cust.CustomerId equals custMapp.CustomerId
                    where cust.CustomerId == CustomerId
                    join user in db.Users on custMapp.UserId equals user.UserId
                    select new CustomerUser
                    {
                        CustomerUserMappingId = custMapp.CustomerUserMappingId,
                        CustomerId = custMapp.CustomerId,
                        CustomerName = cust.CustomerName,
                        UserId = custMapp.UserId,
                        UserFullName = user.Firstname + " " + user.Lastname,
                        IsAdmin = custMapp.IsAdmin
                    }).ToList();
        }

        public User IsValidateCredentials(string login, string password)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // The login text is matched against Login, Email or PhoneNumer, and the stored hash is
            // compared with the hash of the supplied password. That hash does not depend on the
            // row, so EF Core evaluates it on the client as a query parameter. Returns the first
            // matching user, or null when nothing matches.
            return db.Users.FirstOrDefault(u => (u.Login == login || u.Email == login || u.PhoneNumer == login) && u.Password == ModelUtils.MD5Hash(password));
        }

        public void UpdateCustomer(Customer inCustomer)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Marking the entry Modified writes every mapped column from the passed object, so
            // fields the caller left unset overwrite stored values.
            db.Entry(inCustomer).State = EntityState.Modified;
            db.SaveChanges();
        }

        public void UpdateTransactionTyp(TransactionTyp inTransactionTyp)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            db.Entry(inTransactionTyp).State = EntityState.Modified;
            db.SaveChanges();
        }

        /// <summary>
        /// A non-empty password is replaced with its hash before saving. An empty or null one is
        /// replaced with the stored hash so the full-row update keeps it.
        /// </summary>
        public void UpdateUser(User user)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            if (!string.IsNullOrEmpty(user.Password))
            {
                user.Password = ModelUtils.MD5Hash(user.Password);
            }
            else
            {
                // GetUserById uses its own short-lived context, so the stored user is not tracked
                // by db, and attaching the passed user with the same key below does not collide.
                user.Password = GetUserById(user.UserId).Password;
            }
            db.Entry(user).State = EntityState.Modified;
            db.SaveChanges();
        }

       

        public List<CashflowGroup> GetCashflowGroupByCustomer(int CustomerId, bool IgnoreSystemSanctionFond)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Same filter pattern as for transaction types: with the flag set, only the sanction
            // fund group is dropped, and member-fee groups still come back.
            return db.CashflowGroups.Where(entry => entry.CustomerId == CustomerId
            && (!IgnoreSystemSanctionFond || (IgnoreSystemSanctionFond && !entry.IsSystemSanctionFond))
            ).ToList();
        }

        public void CreateCashflowGroup(CashflowGroup inCashflowGroup)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            db.Entry(inCashflowGroup).State = EntityState.Added; db.SaveChanges();
        }
       
        /// <summary>
        /// Full-row overwrite from the passed group, like the other Modified updates.
        /// </summary>
        public void UpadateCashflowGroup(CashflowGroup inCashflowGroup)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            db.Entry(inCashflowGroup).State = EntityState.Modified;
            db.SaveChanges();
        }

        public void DeleteCashflowGroup(int CashflowGroupId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            var temp = db.CashflowGroups.FirstOrDefault(t => t.CashflowGroupId == CashflowGroupId);
            db.Entry(temp).State = EntityState.Deleted; db.SaveChanges();
        }

        public void DeleteLoanType(int LoanTypeId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            var temp = db.LoanTypes.FirstOrDefault(t => t.LoanTypeId == LoanTypeId);
            db.Entry(temp).State = EntityState.Deleted; db.SaveChanges();
        }

        public void CreateLoanTyp(LoanType inLoanType)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            db.Entry(inLoanType).State = EntityState.Added;
            db.SaveChanges();
        }

        public void UpdateLoanType(LoanType inLoanType)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            db.Entry(inLoanType).State = EntityState.Modified;
            db.SaveChanges();
        }
        /// <summary>
        /// Overwrites the configuration row whose key the passed object carries.
        /// </summary>
        public void UpdateGlobalAppConfiguration(GlobalAppConfiguration globalAppConfiguration)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            db.Entry(globalAppConfiguration).State = EntityState.Modified;
            db.SaveChanges();
        }

        public List<LoanType> GetLoanTypeByCustomer(int CustomerId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            return db.LoanTypes.Where(entry => entry.CustomerId == CustomerId).ToList();
        }

        /// <summary>
        /// A non-positive customerId means no customer context: the superadmin gets SUPERADMIN and
        /// everyone else NONE. With a positive customerId even the superadmin is judged by
        /// mappings. For example, the superadmin asking about customer 5 with no admin mapping to
        /// it gets NONE.
        /// </summary>
        public UserRole GetUserRole(int customerId, int userId)
        {
            if (customerId <= 0 && GetUserById(userId).Login == TontinardModelUtils.SUPERADMIN_USER_LOGIN)
                return UserRole.SUPERADMIN;

            if (customerId <= 0)
                return UserRole.NONE;

            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            return db.CustomerUserMappings.Where(entry => entry.CustomerId == customerId && entry.UserId == userId && entry.IsAdmin == true).Any() ? UserRole.GROUPADMIN : UserRole.NONE;
        }

        /// <summary>
        /// The superadmin login always wins. Otherwise the user is GROUPADMIN if any of their
        /// mappings, for any customer, has IsAdmin set.
        /// </summary>
        public UserRole GetAdminOrSuperAdminForAnyGroup(int userId)
        {
            if (GetUserById(userId).Login == TontinardModelUtils.SUPERADMIN_USER_LOGIN)
                return UserRole.SUPERADMIN;

            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            return db.CustomerUserMappings.Where(entry => entry.UserId == userId && entry.IsAdmin == true).Any() ? UserRole.GROUPADMIN : UserRole.NONE;
        }

        /// <summary>
        /// Writes the whole mapping row as passed, so the caller must supply the existing key
        /// together with the intended IsAdmin value.
        /// </summary>
        public void SetUserRole(CustomerUserMapping customerUserMapping)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            db.Entry(customerUserMapping).State = EntityState.Modified;
            db.SaveChanges();
        }


        /// <summary>
        /// Rejects a null or empty password before any database work, then loads the tracked user
        /// and replaces its stored hash with the hash of the new password.
        /// </summary>
        public void ChangeUserPassword(int UserId, string newPassword)
        {
            if (string.IsNullOrEmpty(newPassword))
            {
                throw new ArgumentNullException("The paswword must not be empty");
            }
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            var user = db.Users.FirstOrDefault(u => u.UserId == UserId);
            if (!string.IsNullOrEmpty(newPassword))
            {
                user.Password = ModelUtils.MD5Hash(newPassword);
            }

            db.Entry(user).State = EntityState.Modified;
            db.SaveChanges();
        }

        public List<TransferType> GetTransferType()
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // TransferTypeId is compared through an int cast, so only entries whose underlying
            // numeric value is positive are returned.
            return db.TransferTypes.Where(entry => (int)entry.TransferTypeId > 0).ToList();
        }

        public List<PeriodType> GetPeriodTypes()
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Same positive-value filter as GetTransferType, applied to the period type key.
            return db.PeriodTypes.Where(entry => (int)entry.PeriodTypeId > 0).ToList();
        }

        public List<LoanTypeView> GetLoanTypeViewByCustomer(int CustomerId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Joins each loan type to its period type to build a display label. A loan type whose
            // PeriodTypeId matches no period row is dropped. Example: ShortDescription "Prêt",
            // rate 5, RepaymentPeriodValue 12 and period description "mois" give "Prêt (5% en 12
            // mois )", with the space before the closing bracket.
            return db.LoanTypes.Where(entry => entry.CustomerId == CustomerId).Join(db.PeriodTypes, entry => entry.PeriodTypeId, period => period.PeriodTypeId,
                (entry, period) => new LoanTypeView
                {
                    CustomerId = entry.CustomerId,
                    InterestRateInPercent = entry.InterestRateInPercent,
                    IsActiv = entry.IsActiv,
                    LoanTypeId = entry.LoanTypeId,
                    LoanTypeDisplay = entry.ShortDescription + " (" + entry.InterestRateInPercent + "%" + " en " + entry.RepaymentPeriodValue + " " + period.Description + " )",
                    PeriodTypeId = entry.PeriodTypeId,
                    RepaymentPeriodValue = entry.RepaymentPeriodValue,
                    ShortDescription = entry.ShortDescription
                }
            ).ToList();
        }

        /// <summary>
        /// Returns true when the stored hash still equals the hash of a fixed initial value. For
        /// the superadmin that value is SUPERADMIN_INITIAL_DUMMY_PASSWORD; for every other user it
        /// is the literal compared below.
        /// </summary>
        public bool IsDUmmyUserPassword(int UserId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            var user = db.Users.FirstOrDefault(entity => entity.UserId == UserId);
            if (user.Login == TontinardModelUtils.SUPERADMIN_USER_LOGIN)
                return user.Password == ModelUtils.MD5Hash(TontinardModelUtils.SUPERADMIN_INITIAL_DUMMY_PASSWORD);

            return user.Password == ModelUtils.MD5Hash("000000");
        }

        public void CreateReport(ReportArchiv reportArchiv)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Inserts the archive entry exactly as given, with its CustomerId already set.
            db.Entry(reportArchiv).State = EntityState.Added;
            db.SaveChanges();
        }

        public List<ReportArchiv> GetReportArchiv(int CustomerId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Returns every archived report of the customer, with no filtering or ordering
            // applied.
            return db.ReportArchivs.Where(entry => entry.CustomerId == CustomerId).ToList();
        }
        public void DeleteReportArchiv(int ReportArchivId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Removes the archive row whose id matches, using the same load-then-mark-Deleted
            // pattern as the other deletes.
            var temp = db.ReportArchivs.FirstOrDefault(r => r.ReportArchivId == ReportArchivId);
            db.Entry(temp).State = EntityState.Deleted; db.SaveChanges();
        }
        public CustomerTyp GetCustomerTypById(int CustomerTypId)
        {
            using var factory = new ApplicationDbContextFactory();
            using var db = factory.CreateDbContext(args);
            // Unlike GetCustomerTyps, this lookup ignores IsActiv, so inactive types are still
            // returned by id.
            return db.CustomerTyps.FirstOrDefault(entry => entry.CustomerTypId == CustomerTypId);
        }
    }
}
