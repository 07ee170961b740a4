/*
 * Describes the SQLite schema through Entity Framework Core: one table per DbSet property, plus
 * unique indexes and money-column conversions set in OnModelCreating. Instances are built from
 * options, as ApplicationDbContextFactory does, and MyDbContextSeeder migrates and seeds through
 * them.
 */
using TontinardDtos;
using Microsoft.EntityFrameworkCore;

namespace TontinardStandaloneDB.CustomDbContext
{
    public class TontinardSQLiteDBContext : DbContext
    {
        public TontinardSQLiteDBContext(DbContextOptions<TontinardSQLiteDBContext> options)
            : base(options)
        {
        }


        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Email, Login and PhoneNumer must each be unique across users, so two users with the
            // same value fail at SaveChanges; the seeded superadmin already holds "superadmin" for
            // Email and PhoneNumer.
            builder.Entity<User>().HasIndex(u => u.Email).IsUnique();
            builder.Entity<User>().HasIndex(u => u.Login).IsUnique();
            builder.Entity<User>().HasIndex(u => u.PhoneNumer).IsUnique();
            // A user can be mapped to a given customer only once, though it can be mapped to many
            // customers.
            builder.Entity<CustomerUserMapping>().HasIndex(p => new { p.UserId, p.CustomerId }).IsUnique();

            // Configure that property to use the double type in database.
            builder.Entity<Cashflow>().Property(e => e.Amount).HasConversion<double>();
            // The same conversion applies to every amount below; values pass through double on
            // save and load, so they keep only about 15 to 17 significant digits.
            builder.Entity<Sanction>().Property(e => e.Amount).HasConversion<double>();
            builder.Entity<Sanction>().Property(e => e.AmountRefunded).HasConversion<double>();
            builder.Entity<Loan>().Property(e => e.Amount).HasConversion<double>();
            builder.Entity<Loan>().Property(e => e.RepaymentAmount).HasConversion<double>();
            builder.Entity<TontineRoundCashflow>().Property(e => e.Amount).HasConversion<double>();
            builder.Entity<TontineParticipant>().Property(e => e.Amount).HasConversion<double>();
            builder.Entity<CashflowPublicAssociation>().Property(e => e.Amount).HasConversion<double>();
        }


        /// <summary>
        /// GlobalAppConfigurations is the table whose first row tells MyDbContextSeeder that the
        /// database is already initialized.
        /// </summary>
        public DbSet<GlobalAppConfiguration> GlobalAppConfigurations { get; set; }
        public DbSet<Cashflow> Cashflows { get; set; }
        public DbSet<ContractPack> ContractPacks { get; set; }
        public DbSet<Currency> Currencies { get; set; }
        public DbSet<TransferType> TransferTypes { get; set; }
        public DbSet<PeriodType> PeriodTypes { get; set; }
        public DbSet<Customer> Customers { get; set; }
        public DbSet<CustomerTyp> CustomerTyps { get; set; }
        public DbSet<CustomerUserMapping> CustomerUserMappings { get; set; }
        public DbSet<Frequency> Frequencies { get; set; }
        public DbSet<Loan> Loans { get; set; }
        public DbSet<LoanType> LoanTypes { get; set; }
        public DbSet<Sanction> Sanctions { get; set; }
        public DbSet<Tontine> Tontines { get; set; }
        public DbSet<TontineParticipant> TontineParticipants { get; set; }
        public DbSet<TontineRound> TontineRounds { get; set; }
        public DbSet<TontineType> TontineTypes { get; set; }
        public DbSet<TransactionTyp> TransactionTyps { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<TontineRoundCashflow> TontineRoundCashflows { get; set; }
        public DbSet<CashflowGroup> CashflowGroups { get; set; }
        public DbSet<ReportArchiv> ReportArchivs { get; set; }
        public DbSet<CalanderYear> CalanderYears { get; set; }
        public DbSet<CashflowPublicAssociation> CashflowPublicAssociations { get; set; }
        public DbSet<CashflowPublicAssociationHist> CashflowPublicAssociationHists { get; set; }

    }
}
