/*
 * xUnit facts that run the administration, cashflow, tontine and association repositories against
 * a fresh database for each fact, got from TestDatabase and disposed by the using declaration at
 * the top of each one. Each fact builds state through repository calls or
 * TestDatabase.CreateGroup, then reads it back through other queries, so both the write path and
 * the views the application reads are checked. Seeding is checked by reopening the same connection
 * string through ApplicationDbContextFactory and running MyDbContextSeeder a second time. That
 * second run must succeed without adding rows or replacing the stored device id.
 */
using System;
using System.Linq;
using TontinardDtos;
using TontinardStandaloneDB.CustomDbContext;
using TontinardStandaloneDB.Repo.Interface;
using Xunit;

namespace TontinardTests
{
    /// <summary>
    /// Database creation, login and the administration of groups, users, funds and types.
    /// </summary>
    public class DatabaseTests
    {
        [Fact]
        public void CreatesAndSeedsDatabaseOnce()
        {
            using var db = new TestDatabase();
            var admin = db.Administration;
            // The transfer types are ordered by id before comparing, so the assertion also fixes
            // that Versement is seeded before Retrait.
            Assert.Equal(new[] { "Versement", "Retrait" }, admin.GetTransferType().OrderBy(t => t.TransferTypeId).Select(t => t.Description));
            Assert.Equal(4, admin.GetPeriodTypes().Count);
            Assert.Contains(admin.GetCurrencies(), c => c.Description == "FCFA");
            Assert.Equal(new[] { "PAS", "STD" }, admin.GetCustomerTyps().Select(t => t.Code).OrderBy(c => c));
            Assert.Equal(4, admin.GetFrequencies().Count);
            Assert.Equal(2, db.Tontine.GetTontineTypes().Count);
            // A fresh database holds the superadmin account but no customer, and the login fact
            // relies on that account being there.
            Assert.True(admin.ExistsSuperUserAdmin());
            Assert.False(admin.ExistsAnyCustomer());

            // A second start finds the seeded file and adds nothing.
            using (var factory = new ApplicationDbContextFactory())
            using (var ctx = factory.CreateDbContext(new[] { db.ConnectionString }))
            {
                // A second seeding on a separate context with another device id still returns
                // true. The checks below show the transfer types are not doubled and the device id
                // stays the one the first seeding stored.
                Assert.True(MyDbContextSeeder.InitDatabaseAndData(ctx, "other-device"));
            }
            Assert.Equal(2, admin.GetTransferType().Count);
            Assert.Equal("test-device", admin.GetGlobalAppConfiguration().ApplicationDeviceId);
        }

        [Fact]
        public void LoginChecksAndChangesPassword()
        {
            using var db = new TestDatabase();
            var admin = db.Administration;
            // IsValidateCredentials returns the matching user or null, so a wrong password is
            // checked with Null rather than an exception.
            var superadmin = admin.IsValidateCredentials("superadmin", "admin123");
            Assert.NotNull(superadmin);
            Assert.Null(admin.IsValidateCredentials("superadmin", "wrong"));
            // The seeded superadmin still has the dummy password, so the flag stays true until
            // ChangeUserPassword runs.
            Assert.True(admin.IsDUmmyUserPassword(superadmin.UserId));
            Assert.Equal(UserRole.SUPERADMIN, admin.GetAdminOrSuperAdminForAnyGroup(superadmin.UserId));

            // After the change the old password stops matching and the dummy flag clears. An empty
            // new password throws ArgumentNullException instead of being stored.
            admin.ChangeUserPassword(superadmin.UserId, "s3cret!");
            Assert.False(admin.IsDUmmyUserPassword(superadmin.UserId));
            Assert.Null(admin.IsValidateCredentials("superadmin", "admin123"));
            Assert.NotNull(admin.IsValidateCredentials("superadmin", "s3cret!"));
            Assert.Throws<ArgumentNullException>(() => admin.ChangeUserPassword(superadmin.UserId, ""));

            // Members log in with their login and start with the dummy password 000000.
            db.CreateGroup("STD", 1, out var users);
            // With count 1, users[1] is the single member CreateGroup adds; users[0] is the owner,
            // whom the role checks in the other facts treat as group admin.
            var member = admin.IsValidateCredentials(admin.GetUserById(users[1]).Login, "000000");
            Assert.Equal(users[1], member.UserId);
            Assert.True(admin.IsDUmmyUserPassword(member.UserId));
        }

        [Fact]
        public void CreatesGroupWithStandardFundsAndTypesThenDeletesIt()
        {
            using var db = new TestDatabase();
            var admin = db.Administration;
            // The association comes first so that no customer id equals its type id.
            int pas = db.CreateGroup("PAS", 0, out _);
            int std = db.CreateGroup("STD", 0, out var stdUsers);

            // The type is looked up through the customer. If the customer id equalled its type id,
            // a lookup keyed on the wrong id could still pass here.
            Assert.Equal("STD", admin.GetCustomerTypByCustomer(std).Code);
            Assert.Equal("PAS", admin.GetCustomerTypByCustomer(pas).Code);
            Assert.Equal(admin.GetCustomerById(std).ContractPackId, admin.GetContractPackByCustomer(std).ContractPackId);
            // A new group already has a current calendar year, without any separate call.
            Assert.True(db.Cashflow.GetCurrentCalanderYear(std).IsCurrent);

            // A standard group starts with exactly one fund, the system sanction fund, which is
            // also what GetSanctionPaymentCashflowGroup returns. With the flag true the system
            // fund is left out, which is why the result is empty.
            var stdFund = Assert.Single(admin.GetCashflowGroupByCustomer(std, false));
            Assert.True(stdFund.IsSystemSanctionFond);
            Assert.Equal(stdFund.CashflowGroupId, db.Cashflow.GetSanctionPaymentCashflowGroup(std));
            Assert.Empty(admin.GetCashflowGroupByCustomer(std, true));
            var types = admin.GetTransactionTypByCustomer(std, false, false);
            // Three standard types, two inbound (I) and one outbound (O). Ordering by transfer
            // type makes the comparison independent of insert order.
            Assert.Equal(new[] { TransferTyp.I, TransferTyp.I, TransferTyp.O }, types.Select(t => t.TransferTypeId).OrderBy(t => t));
            Assert.Equal(2, admin.GetTransactionTypByCustomer(std, false, true).Count);

            // An association also gets the member-fee fund and type.
            Assert.Equal(2, admin.GetCashflowGroupByCustomer(pas, false).Count);
            Assert.Equal(TransferTyp.I, db.PublicAssociation.GetTransactionTypForMembershipFees(pas).TransferTypeId);
            Assert.NotNull(db.PublicAssociation.GetCashflowGroupForMembershipFees(pas));

            Assert.Equal(UserRole.GROUPADMIN, admin.GetUserRole(std, stdUsers[0]));
            // With true and user 0 every customer is listed. With false only the given user's
            // customers are listed, here the owner's single group.
            Assert.Equal(2, admin.GetCustomers(true, 0).Count);
            Assert.Single(admin.GetCustomers(false, stdUsers[0]));

            // Deleting the customer also removes its funds, transaction types and user mappings,
            // as the empty queries below require.
            admin.DeleteCustomer(std);
            Assert.Null(admin.GetCustomerById(std));
            Assert.Empty(admin.GetCashflowGroupByCustomer(std, false));
            Assert.Empty(admin.GetTransactionTypByCustomer(std, false, false));
            Assert.Empty(admin.GetCustomersByUser(stdUsers[0]));
        }

        [Fact]
        public void AddsUsersToGroupWithRoles()
        {
            using var db = new TestDatabase();
            var admin = db.Administration;
            int customerId = db.CreateGroup("STD", 1, out var users);
            int other = db.CreateGroup("STD", 0, out var otherUsers);

            // The new member has no admin role in its own group or in any group. Customer id 0
            // also yields NONE instead of failing.
            Assert.Equal(UserRole.NONE, admin.GetUserRole(customerId, users[1]));
            Assert.Equal(UserRole.NONE, admin.GetAdminOrSuperAdminForAnyGroup(users[1]));
            Assert.Equal(UserRole.NONE, admin.GetUserRole(0, users[1]));

            // The owner of the other group joins this one as plain member, then is made admin.
            admin.AddUserToCustomer(otherUsers[0], customerId);
            // SetUserRole is given the existing mapping id together with both ids and the new
            // IsAdmin flag, so the row is read first.
            var mapping = admin.GetUsersByCustomer(customerId).Single(u => u.UserId == otherUsers[0]);
            Assert.Equal(UserRole.NONE, admin.GetUserRole(customerId, otherUsers[0]));
            // Joining as a plain member gives no role in this group, but the user is still
            // reported as GROUPADMIN through the group they own.
            Assert.Equal(UserRole.GROUPADMIN, admin.GetAdminOrSuperAdminForAnyGroup(otherUsers[0]));
            admin.SetUserRole(new CustomerUserMapping { CustomerUserMappingId = mapping.CustomerUserMappingId, CustomerId = customerId, UserId = otherUsers[0], IsAdmin = true });
            Assert.Equal(UserRole.GROUPADMIN, admin.GetUserRole(customerId, otherUsers[0]));
            Assert.Equal(2, admin.GetCustomersByUser(otherUsers[0]).Count);

            // Two mappings remain, the owner's and the member's. Three users remain, exactly the
            // ones the two CreateGroup calls made, so removing a mapping keeps the user.
            admin.DeleteCustomerUser(otherUsers[0], customerId);
            Assert.Equal(2, admin.GetUsersByCustomer(customerId).Count);
            Assert.Equal(3, admin.GetUsers().Count);

            // Updating a user without password keeps the stored one.
            var user = admin.GetUserById(users[1]);
            // A null Password makes UpdateUser keep the stored one. The later login with the dummy
            // password proves this and returns the new first name.
            user.Password = null;
            user.Firstname = "Awa";
            admin.UpdateUser(user);
            Assert.Equal("Awa", admin.IsValidateCredentials(user.Login, "000000").Firstname);
        }

        [Fact]
        public void KeepsFundsTransactionTypesAndLoanTypes()
        {
            using var db = new TestDatabase();
            var admin = db.Administration;
            int customerId = db.CreateGroup("STD", 0, out _);

            var fund = new CashflowGroup { CustomerId = customerId, Name = "Caisse", Description = "Caisse commune", IsActiv = true };
            // The same instance is updated and later deleted by fund.CashflowGroupId, so
            // CreateCashflowGroup has to fill in the new id on it.
            admin.CreateCashflowGroup(fund);
            fund.Name = "Caisse principale";
            admin.UpadateCashflowGroup(fund);
            Assert.Equal("Caisse principale", Assert.Single(admin.GetCashflowGroupByCustomer(customerId, true)).Name);

            var typ = new TransactionTyp { CustomerId = customerId, Name = "Dons", Description = "Dons reçus", TransferTypeId = TransferTyp.I, IsActiv = true };
            admin.CreateTransactionTyp(typ);
            // With both flags true only the custom Dons type is listed, and the three standard
            // types are left out.
            Assert.Equal("Dons", Assert.Single(admin.GetTransactionTypByCustomer(customerId, true, true)).Name);
            admin.DeleteTransactionTyp(typ.TransactionTypId);
            Assert.Empty(admin.GetTransactionTypByCustomer(customerId, true, true));

            admin.CreateLoanTyp(new LoanType { CustomerId = customerId, ShortDescription = "Court", RepaymentPeriodValue = 3, PeriodTypeId = PeriodTyp.MONTH, InterestRateInPercent = 10, IsActiv = true });
            // Only the first ten characters are compared: the short description, a space, an
            // opening parenthesis and the rate with its percent sign. Whatever follows is not
            // checked.
            Assert.Equal("Court (10%", Assert.Single(admin.GetLoanTypeViewByCustomer(customerId)).LoanTypeDisplay.Substring(0, 10));
            admin.DeleteLoanType(admin.GetLoanTypeByCustomer(customerId).Single().LoanTypeId);
            Assert.Empty(admin.GetLoanTypeByCustomer(customerId));

            // The fund list with true shows only user funds, so after this delete it is empty
            // while the sanction fund remains.
            admin.DeleteCashflowGroup(fund.CashflowGroupId);
            Assert.Empty(admin.GetCashflowGroupByCustomer(customerId, true));
        }
    }
}
