using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TontinardDtos;
using TontinardStandaloneDB.CustomDbContext;
using TontinardStandaloneDB.Repo.Impl;

namespace TontinardTests
{
    /// <summary>
    /// A new SQLite file in a temporary folder, created and seeded as the program does at start,
    /// with the four repositories built on its connection string.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public string Folder { get; }
        public string ConnectionString { get; }
        public AdministrationRepository Administration { get; }
        public CashflowRepository Cashflow { get; }
        public PublicAssociationRepository PublicAssociation { get; }
        public TontineRepository Tontine { get; }

        /// <summary>
        /// Amounts and dates are checked as text: the same culture on every machine.
        /// </summary>
        static TestDatabase()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        }

        public TestDatabase()
        {
            Folder = Path.Combine(Path.GetTempPath(), "ttn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            ConnectionString = "Data Source=" + Path.Combine(Folder, "test.compta");
            using (var factory = new ApplicationDbContextFactory())
            using (var ctx = factory.CreateDbContext(new[] { ConnectionString }))
            {
                if (!MyDbContextSeeder.InitDatabaseAndData(ctx, "test-device"))
                {
                    throw new InvalidOperationException("seeding failed");
                }
            }
            Administration = new AdministrationRepository(ConnectionString);
            Cashflow = new CashflowRepository(ConnectionString);
            PublicAssociation = new PublicAssociationRepository(ConnectionString);
            Tontine = new TontineRepository(ConnectionString);
        }

        /// <summary>
        /// Creates a group of the given type code (STD, PAS) in FCFA, owned by a new user, with
        /// further members; userIds holds the owner first.
        /// </summary>
        public int CreateGroup(string typeCode, int members, out List<int> userIds)
        {
            var customer = new Customer
            {
                CustomerName = "Groupe " + typeCode,
                CustomerTypId = Administration.GetCustomerTyps().Single(t => t.Code == typeCode).CustomerTypId,
                CurrencyId = Administration.GetCurrencies().Single(c => c.Code == TontinardModelUtils.CurrencyFCFA).CurrencyId,
                ContractPackId = Administration.GetContractPacks().First().ContractPackId
            };
            Administration.CreateCustomer(customer, NewUser());
            for (int i = 0; i < members; i++)
            {
                Administration.CreateUserByCustomer(NewUser(), customer.CustomerId);
            }
            userIds = Administration.GetUsersByCustomer(customer.CustomerId).Select(u => u.UserId).ToList();
            return customer.CustomerId;
        }

        private int _userCount;
        private User NewUser()
        {
            _userCount++;
            return new User { Firstname = "Prenom" + _userCount, Lastname = "Nom" + _userCount, Login = "membre" + _userCount, Password = "000000", IsActiv = true };
        }

        public void Dispose()
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
