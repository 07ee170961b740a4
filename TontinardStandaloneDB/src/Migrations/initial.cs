/*
 * Builds the complete SQLite schema for the application as one Entity Framework Core migration. Up
 * first creates the lookup tables, then Customers, then the tables keyed to customers, calendar
 * years, users, tontines, loans and sanctions, and adds the secondary indexes at the end. Each
 * foreign key is declared inside its own table's CreateTable call, and every referenced table is
 * created earlier in Up than the tables that point at it. Down drops all 25 tables, dependents
 * before principals. The two methods share no state: EF Core runs Up when the migration is applied
 * and Down when it is reverted.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace TontinardStandaloneDB.Migrations
{
    public partial class initial : Migration
    {
        /// <summary>
        /// Creates 25 tables and then 44 indexes, four of them unique. Each CreateTable takes an
        /// anonymous object whose property order becomes the column order, plus a constraints
        /// lambda holding the primary key and any foreign keys. Store types are SQLite names:
        /// INTEGER for ints and bools (bools hold 0 or 1) and TEXT for strings. A few columns carry
        /// other names such as datetime2, decimal(18,2) or REAL. Moving a CreateTable call above a
        /// table it references breaks the created-before rule that the rest of Up keeps.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ContractPacks has no foreign keys and only Customers points at it, so it can be
            // created first. The Sqlite:Autoincrement annotation makes the provider emit
            // AUTOINCREMENT on the INTEGER primary key. SQLite then hands out ever-increasing keys
            // and does not reuse the key of a deleted row, tracking the highest value in its
            // sqlite_sequence table.
            migrationBuilder.CreateTable(
                name: "ContractPacks",
                columns: table => new
                {
                    ContractPackId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", nullable: false),
                    PackName = table.Column<string>(type: "TEXT", nullable: false),
                    MaxUserSize = table.Column<int>(type: "INTEGER", nullable: false),
                    MaxSizeOfData = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActiv = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // An INTEGER primary key in SQLite is an alias for the rowid, so a lookup by
                    // ContractPackId goes straight to the row without a separate index.
                    table.PrimaryKey("PK_ContractPacks", x => x.ContractPackId);
                });

            // Currencies is referenced by Customers with cascade delete. Removing a currency
            // therefore removes every customer that uses it, and through those customers most of
            // their data. IsDefault is a plain 0/1 column, and no index or constraint here limits
            // how many rows have it set.
            migrationBuilder.CreateTable(
                name: "Currencies",
                columns: table => new
                {
                    CurrencyId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    Code = table.Column<string>(type: "TEXT", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key uses the same rowid-alias form as the other autoincrement lookup
                    // tables.
                    table.PrimaryKey("PK_Currencies", x => x.CurrencyId);
                });

            // CustomerTyps is the third table Customers depends on, again with cascade delete.
            // Deleting a customer type with IsActiv still set removes its customers just the same,
            // because the flag plays no part in the constraint.
            migrationBuilder.CreateTable(
                name: "CustomerTyps",
                columns: table => new
                {
                    CustomerTypId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    Code = table.Column<string>(type: "TEXT", nullable: false),
                    IsActiv = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Created before Customers, whose FK_Customers_CustomerTyps_CustomerTypId
                    // constraint names this table and key.
                    table.PrimaryKey("PK_CustomerTyps", x => x.CustomerTypId);
                });

            // Frequencies is referenced with cascade delete only by Tontines.
            // GlobalAppConfigurations also has a FrequencyId column, but no constraint ties it to
            // this table, so deleting a frequency leaves configuration rows untouched.
            migrationBuilder.CreateTable(
                name: "Frequencies",
                columns: table => new
                {
                    FrequencyId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FrequencyName = table.Column<string>(type: "TEXT", nullable: false),
                    FrequencyCode = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // FrequencyId here is the principal column that
                    // FK_Tontines_Frequencies_FrequencyId points at.
                    table.PrimaryKey("PK_Frequencies", x => x.FrequencyId);
                });

            // GlobalAppConfigurations has no foreign keys, and no other table references it. The
            // DateTime and TimeSpan columns are declared TEXT, so dates and times are stored as
            // strings rather than numbers. ApplicationLicense is the only nullable column, so a
            // row can be inserted before a license value exists, but every other column needs a
            // value.
            migrationBuilder.CreateTable(
                name: "GlobalAppConfigurations",
                columns: table => new
                {
                    GlobalAppConfigurationId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LicenseEndDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    InstallationDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ApplicationDeviceId = table.Column<string>(type: "TEXT", nullable: false),
                    ApplicationLicense = table.Column<string>(type: "TEXT", nullable: true),
                    IsAutoArchivActiv = table.Column<bool>(type: "INTEGER", nullable: false),
                    AppDatabaseAchivRootPath = table.Column<string>(type: "TEXT", nullable: false),
                    AchivTimeOfDay = table.Column<TimeSpan>(type: "TEXT", nullable: false),
                    FrequencyId = table.Column<int>(type: "INTEGER", nullable: false),
                    MaxArchivFilesAllowed = table.Column<int>(type: "INTEGER", nullable: false),
                    LastArchivDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // No secondary index is created for this table later in Up, so the rowid key
                    // is its only index.
                    table.PrimaryKey("PK_GlobalAppConfigurations", x => x.GlobalAppConfigurationId);
                });

            // PeriodTypes has no Autoincrement annotation, so its key is created without
            // AUTOINCREMENT. As an INTEGER primary key it still gets rowid behaviour: an insert
            // that omits the key receives the current maximum plus one, so a row with key 3
            // followed by a delete and a new insert can see 3 given out again. LoanTypes
            // references this table with cascade delete.
            migrationBuilder.CreateTable(
                name: "PeriodTypes",
                columns: table => new
                {
                    PeriodTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key doubles as the target of FK_LoanTypes_PeriodTypes_PeriodTypeId.
                    table.PrimaryKey("PK_PeriodTypes", x => x.PeriodTypeId);
                });

            // TontineTypes uses an autoincrement key and is referenced only by Tontines, with
            // cascade delete. Removing a type therefore removes every tontine of that type
            // together with its participants and rounds, unless a sanction still points at one of
            // those tontines.
            migrationBuilder.CreateTable(
                name: "TontineTypes",
                columns: table => new
                {
                    TontineTypeId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TontineTypeCode = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Principal key for FK_Tontines_TontineTypes_TontineTypeId.
                    table.PrimaryKey("PK_TontineTypes", x => x.TontineTypeId);
                });

            // Like PeriodTypes, TransferTypes is created without the Autoincrement annotation, so
            // keys are plain rowid aliases that may be reused after deletes. TransactionTyps
            // references it with cascade delete. The integer TransferTyp columns in the cashflow
            // tables carry no constraint to this table.
            migrationBuilder.CreateTable(
                name: "TransferTypes",
                columns: table => new
                {
                    TransferTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Principal key for FK_TransactionTyps_TransferTypes_TransferTypeId.
                    table.PrimaryKey("PK_TransferTypes", x => x.TransferTypeId);
                });

            // Users is created before Customers because the mapping, loan, sanction, participant
            // and cashflow tables reference it. CreatedByUserId is a required integer with no
            // foreign key, so the database does not check that it names an existing user. Login is
            // required, while Email and PhoneNumer are nullable; all three get unique indexes at
            // the end of Up.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    UserId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedByUserId = table.Column<int>(type: "INTEGER", nullable: false),
                    Firstname = table.Column<string>(type: "TEXT", nullable: false),
                    Lastname = table.Column<string>(type: "TEXT", nullable: false),
                    IsActiv = table.Column<bool>(type: "INTEGER", nullable: false),
                    Login = table.Column<string>(type: "TEXT", nullable: false),
                    Password = table.Column<string>(type: "TEXT", nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    PhoneNumer = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Principal key for every UserId foreign key further down, most of them with
                    // cascade delete.
                    table.PrimaryKey("PK_Users", x => x.UserId);
                });

            // Customers is the first table with foreign keys, pointing at three lookup tables with
            // cascade delete. For example, with foreign keys enforced, deleting one ContractPacks
            // row deletes its customers, and that in turn deletes their calendar years, groups,
            // mappings, loans, sanctions and cashflows. A customer that still has TransactionTyps
            // rows blocks that chain, because that foreign key has no delete action.
            migrationBuilder.CreateTable(
                name: "Customers",
                columns: table => new
                {
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CustomerName = table.Column<string>(type: "TEXT", nullable: false),
                    ContractPackId = table.Column<int>(type: "INTEGER", nullable: false),
                    CustomerTypId = table.Column<int>(type: "INTEGER", nullable: false),
                    CurrencyId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The autoincrement CustomerId is the key every customer-scoped table below
                    // joins on.
                    table.PrimaryKey("PK_Customers", x => x.CustomerId);
                    // Cascade means a customer cannot outlive its contract pack. Each customer row
                    // needs a matching ContractPackId because the column is not nullable.
                    table.ForeignKey(
                        name: "FK_Customers_ContractPacks_ContractPackId",
                        column: x => x.ContractPackId,
                        principalTable: "ContractPacks",
                        principalColumn: "ContractPackId",
                        onDelete: ReferentialAction.Cascade);
                    // The same cascade rule applies to the currency: deleting a currency deletes
                    // the customers that use it.
                    table.ForeignKey(
                        name: "FK_Customers_Currencies_CurrencyId",
                        column: x => x.CurrencyId,
                        principalTable: "Currencies",
                        principalColumn: "CurrencyId",
                        onDelete: ReferentialAction.Cascade);
                    // Third cascade path into Customers. SQLite allows several cascade paths to
                    // the same table, so all three can coexist.
                    table.ForeignKey(
                        name: "FK_Customers_CustomerTyps_CustomerTypId",
                        column: x => x.CustomerTypId,
                        principalTable: "CustomerTyps",
                        principalColumn: "CustomerTypId",
                        onDelete: ReferentialAction.Cascade);
                });

            // CalanderYears holds per-customer periods, and several later tables reference it with
            // cascade delete. StartDate and EndDate are declared datetime2, which SQLite only uses
            // to pick a type affinity (NUMERIC for this name). A date string that does not parse
            // as a number is kept as text. The IsCurrent and IsClose flags carry no constraint
            // limiting how many years per customer have them set.
            migrationBuilder.CreateTable(
                name: "CalanderYears",
                columns: table => new
                {
                    CalanderYearId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsCurrent = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsClose = table.Column<bool>(type: "INTEGER", nullable: false),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false),
                    StartDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EndDate = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // Principal key for the CalanderYearId foreign keys on Loans, Sanctions,
                    // Cashflows and both public-association tables.
                    table.PrimaryKey("PK_CalanderYears", x => x.CalanderYearId);
                    // Deleting a customer removes its years, and through the year cascades it
                    // removes the loans, sanctions and cashflows attached to them.
                    table.ForeignKey(
                        name: "FK_CalanderYears_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                });

            // CashflowGroups belong to one customer. The two IsSystem flags are plain 0/1 columns
            // with no uniqueness rule. Cashflows and both public-association tables reference a
            // group with cascade delete, so deleting a group deletes every cashflow booked to it.
            migrationBuilder.CreateTable(
                name: "CashflowGroups",
                columns: table => new
                {
                    CashflowGroupId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    IsActiv = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSystemSanctionFond = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSystemMemberFees = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Principal key for the CashflowGroupId foreign keys defined later.
                    table.PrimaryKey("PK_CashflowGroups", x => x.CashflowGroupId);
                    // Cascade from Customers, so groups disappear with their customer.
                    table.ForeignKey(
                        name: "FK_CashflowGroups_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                });

            // CustomerUserMappings links users to customers, with IsAdmin stored per pair. The
            // unique index on (UserId, CustomerId) added later allows only one mapping row, and so
            // one IsAdmin value, for each user and customer pair.
            migrationBuilder.CreateTable(
                name: "CustomerUserMappings",
                columns: table => new
                {
                    CustomerUserMappingId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsAdmin = table.Column<bool>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The surrogate key exists alongside the unique pair, so the mapping row can
                    // be addressed by either.
                    table.PrimaryKey("PK_CustomerUserMappings", x => x.CustomerUserMappingId);
                    // Deleting a customer removes its mappings.
                    table.ForeignKey(
                        name: "FK_CustomerUserMappings_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user removes that user's mappings to all customers.
                    table.ForeignKey(
                        name: "FK_CustomerUserMappings_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "UserId",
                        onDelete: ReferentialAction.Cascade);
                });

            // LoanTypes are per-customer loan templates combining a RepaymentPeriodValue with a
            // PeriodTypeId and an interest rate. No table in this schema references LoanTypes, and
            // Loans has no LoanTypeId column, so deleting a loan type does not touch existing
            // loans. The decimal(18,2) name gives SQLite NUMERIC affinity, and SQLite does not
            // round stored values to two places.
            migrationBuilder.CreateTable(
                name: "LoanTypes",
                columns: table => new
                {
                    LoanTypeId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ShortDescription = table.Column<string>(type: "TEXT", nullable: false),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false),
                    RepaymentPeriodValue = table.Column<int>(type: "INTEGER", nullable: false),
                    PeriodTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    InterestRateInPercent = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    IsActiv = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Key for the template rows. Nothing else holds a foreign key to it.
                    table.PrimaryKey("PK_LoanTypes", x => x.LoanTypeId);
                    // Cascade from Customers.
                    table.ForeignKey(
                        name: "FK_LoanTypes_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from PeriodTypes, so removing a period type removes the loan types
                    // that use it.
                    table.ForeignKey(
                        name: "FK_LoanTypes_PeriodTypes_PeriodTypeId",
                        column: x => x.PeriodTypeId,
                        principalTable: "PeriodTypes",
                        principalColumn: "PeriodTypeId",
                        onDelete: ReferentialAction.Cascade);
                });

            // ReportArchivs records a file path and a date per customer. The path is only a
            // string: deleting the row through the customer cascade does not remove any file on
            // disk.
            migrationBuilder.CreateTable(
                name: "ReportArchivs",
                columns: table => new
                {
                    ReportArchivId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false),
                    ReportFilePath = table.Column<string>(type: "TEXT", nullable: false),
                    ReportDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Key for archive rows. No other table references it.
                    table.PrimaryKey("PK_ReportArchivs", x => x.ReportArchivId);
                    // Cascade from Customers.
                    table.ForeignKey(
                        name: "FK_ReportArchivs_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Tontines holds the per-customer savings circles and is the principal for
            // TontineParticipants, TontineRounds and Sanctions. ContributionAmount is required,
            // while the two SanctionByFailure columns are both nullable, so a row may carry a
            // percent, an amount, both or neither. StartDate and EndDate use the datetime2
            // declaration like CalanderYears. No check constraint orders the two dates.
            migrationBuilder.CreateTable(
                name: "Tontines",
                columns: table => new
                {
                    TontineId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TontineName = table.Column<string>(type: "TEXT", nullable: false),
                    TontineTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false),
                    PaymentMode = table.Column<string>(type: "TEXT", nullable: false),
                    OwnerName = table.Column<string>(type: "TEXT", nullable: true),
                    Rules = table.Column<string>(type: "TEXT", nullable: true),
                    ContributionAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    SanctionByFailurePercent = table.Column<decimal>(type: "decimal(18,2)", nullable: true),
                    SanctionByFailureAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: true),
                    Terminated = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPublic = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsVirtual = table.Column<bool>(type: "INTEGER", nullable: false),
                    StartDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EndDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    FrequencyId = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActiv = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Principal key for participants, rounds and the nullable Sanctions.TontineId.
                    table.PrimaryKey("PK_Tontines", x => x.TontineId);
                    // Cascade from Customers. With foreign keys enforced, a tontine still
                    // referenced by a sanction through TontineId blocks this cascade unless that
                    // sanction is deleted in the same statement.
                    table.ForeignKey(
                        name: "FK_Tontines_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Frequencies, so removing a frequency deletes the tontines
                    // scheduled with it.
                    table.ForeignKey(
                        name: "FK_Tontines_Frequencies_FrequencyId",
                        column: x => x.FrequencyId,
                        principalTable: "Frequencies",
                        principalColumn: "FrequencyId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from TontineTypes, with the same effect for removed types.
                    table.ForeignKey(
                        name: "FK_Tontines_TontineTypes_TontineTypeId",
                        column: x => x.TontineTypeId,
                        principalTable: "TontineTypes",
                        principalColumn: "TontineTypeId",
                        onDelete: ReferentialAction.Cascade);
                });

            // TransactionTyps can be shared or customer-specific. CustomerId is nullable, and a
            // NULL foreign key value passes the constraint check, so rows with no customer are
            // allowed. The IsSystem flags are plain 0/1 columns.
            migrationBuilder.CreateTable(
                name: "TransactionTyps",
                columns: table => new
                {
                    TransactionTypId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    TransferTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    IsSystem = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSystemSanction = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSystemMemberFees = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActiv = table.Column<bool>(type: "INTEGER", nullable: false),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Key for transaction types. No table in this migration references it.
                    table.PrimaryKey("PK_TransactionTyps", x => x.TransactionTypId);
                    // No onDelete is given, so the migration builder uses
                    // ReferentialAction.NoAction. With foreign keys enforced, a customer that
                    // still has transaction types cannot be deleted until those rows are removed
                    // or their CustomerId is cleared.
                    table.ForeignKey(
                        name: "FK_TransactionTyps_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId");
                    // Cascade from TransferTypes, so removing a transfer type removes its
                    // transaction types.
                    table.ForeignKey(
                        name: "FK_TransactionTyps_TransferTypes_TransferTypeId",
                        column: x => x.TransferTypeId,
                        principalTable: "TransferTypes",
                        principalColumn: "TransferTypeId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Loans are tied to a calendar year, a customer and a user, all with cascade delete.
            // CashflowId is a required integer with no foreign key, so the database does not check
            // it against Cashflows. Amount and RepaymentAmount are CLR doubles declared
            // decimal(18,2), which SQLite stores with NUMERIC affinity.
            migrationBuilder.CreateTable(
                name: "Loans",
                columns: table => new
                {
                    LoanId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CashflowId = table.Column<int>(type: "INTEGER", nullable: false),
                    CalanderYearId = table.Column<int>(type: "INTEGER", nullable: false),
                    Amount = table.Column<double>(type: "decimal(18,2)", nullable: false),
                    RepaymentAmount = table.Column<double>(type: "decimal(18,2)", nullable: false),
                    Reason = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false),
                    RepaymentComplete = table.Column<bool>(type: "INTEGER", nullable: false),
                    RepaymentDeadline = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModificationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Principal key for the nullable Sanctions.LoanId.
                    table.PrimaryKey("PK_Loans", x => x.LoanId);
                    // Cascade from CalanderYears. Closing or deleting a year by deleting its row
                    // removes its loans.
                    table.ForeignKey(
                        name: "FK_Loans_CalanderYears_CalanderYearId",
                        column: x => x.CalanderYearId,
                        principalTable: "CalanderYears",
                        principalColumn: "CalanderYearId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Customers.
                    table.ForeignKey(
                        name: "FK_Loans_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Users. Suppose a loan belongs to user 5 and a sanction owned by
                    // user 9 points at that loan: deleting user 5 then fails while foreign keys
                    // are enforced, because the sanction's LoanId constraint has no delete action
                    // and nothing deletes that sanction in the same statement.
                    table.ForeignKey(
                        name: "FK_Loans_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "UserId",
                        onDelete: ReferentialAction.Cascade);
                });

            // CashflowPublicAssociationHists is a history table with the same payload columns as
            // CashflowPublicAssociations, plus ActionDate, an integer Action and the associated
            // row's id. That id has no foreign key, so history rows survive deletion of the row
            // they describe. The table is created before CashflowPublicAssociations, which works
            // because nothing constrains the link.
            migrationBuilder.CreateTable(
                name: "CashflowPublicAssociationHists",
                columns: table => new
                {
                    CashflowPublicAssociationHistId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CashflowPublicAssociationId = table.Column<int>(type: "INTEGER", nullable: false),
                    ActionDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Action = table.Column<int>(type: "INTEGER", nullable: false),
                    Amount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false),
                    CalanderYearId = table.Column<int>(type: "INTEGER", nullable: false),
                    CashflowGroupId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: true),
                    TransferTyp = table.Column<int>(type: "INTEGER", nullable: false),
                    TransationReason = table.Column<string>(type: "TEXT", nullable: false),
                    Comment = table.Column<string>(type: "TEXT", nullable: true),
                    CashFlowDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModificationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Key for history rows. No other table references it.
                    table.PrimaryKey("PK_CashflowPublicAssociationHists", x => x.CashflowPublicAssociationHistId);
                    // Cascade from CalanderYears, so history is deleted together with its year.
                    table.ForeignKey(
                        name: "FK_CashflowPublicAssociationHists_CalanderYears_CalanderYearId",
                        column: x => x.CalanderYearId,
                        principalTable: "CalanderYears",
                        principalColumn: "CalanderYearId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from CashflowGroups.
                    table.ForeignKey(
                        name: "FK_CashflowPublicAssociationHists_CashflowGroups_CashflowGroupId",
                        column: x => x.CashflowGroupId,
                        principalTable: "CashflowGroups",
                        principalColumn: "CashflowGroupId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Customers.
                    table.ForeignKey(
                        name: "FK_CashflowPublicAssociationHists_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                    // UserId is nullable here and the foreign key has no onDelete, so it gets
                    // NoAction. A user named in history blocks deletion of that user while foreign
                    // keys are enforced, whereas a NULL UserId references no user at all.
                    table.ForeignKey(
                        name: "FK_CashflowPublicAssociationHists_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "UserId");
                });

            // CashflowPublicAssociations carries the live rows whose changes the history table
            // records. Its columns match the history table minus ActionDate and Action, though
            // Amount is a CLR double here and a decimal there. Its foreign keys follow the same
            // pattern: cascade for year, group and customer, and no action for the nullable user.
            migrationBuilder.CreateTable(
                name: "CashflowPublicAssociations",
                columns: table => new
                {
                    CashflowPublicAssociationId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Amount = table.Column<double>(type: "decimal(18,2)", nullable: false),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false),
                    CalanderYearId = table.Column<int>(type: "INTEGER", nullable: false),
                    CashflowGroupId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: true),
                    TransferTyp = table.Column<int>(type: "INTEGER", nullable: false),
                    TransationReason = table.Column<string>(type: "TEXT", nullable: false),
                    Comment = table.Column<string>(type: "TEXT", nullable: true),
                    CashFlowDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModificationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Key for the live rows. The history table stores this id without a
                    // constraint.
                    table.PrimaryKey("PK_CashflowPublicAssociations", x => x.CashflowPublicAssociationId);
                    // Cascade from CalanderYears.
                    table.ForeignKey(
                        name: "FK_CashflowPublicAssociations_CalanderYears_CalanderYearId",
                        column: x => x.CalanderYearId,
                        principalTable: "CalanderYears",
                        principalColumn: "CalanderYearId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from CashflowGroups.
                    table.ForeignKey(
                        name: "FK_CashflowPublicAssociations_CashflowGroups_CashflowGroupId",
                        column: x => x.CashflowGroupId,
                        principalTable: "CashflowGroups",
                        principalColumn: "CashflowGroupId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Customers.
                    table.ForeignKey(
                        name: "FK_CashflowPublicAssociations_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                    // NoAction user link, so a user referenced here blocks that user's deletion
                    // while foreign keys are enforced.
                    table.ForeignKey(
                        name: "FK_CashflowPublicAssociations_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "UserId");
                });

            // TontineParticipants links a user to a tontine with an Amount stored as REAL, which
            // is floating point and not a fixed two-decimal value. No unique index covers (UserId,
            // TontineId), so the same user may appear more than once in one tontine.
            migrationBuilder.CreateTable(
                name: "TontineParticipants",
                columns: table => new
                {
                    TontineParticipantId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Amount = table.Column<double>(type: "REAL", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    TontineId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Key for participant rows.
                    table.PrimaryKey("PK_TontineParticipants", x => x.TontineParticipantId);
                    // Cascade from Tontines, so participants go with their tontine.
                    table.ForeignKey(
                        name: "FK_TontineParticipants_Tontines_TontineId",
                        column: x => x.TontineId,
                        principalTable: "Tontines",
                        principalColumn: "TontineId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Users, so deleting a user drops them from every tontine.
                    table.ForeignKey(
                        name: "FK_TontineParticipants_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "UserId",
                        onDelete: ReferentialAction.Cascade);
                });

            // TontineRounds are the scheduled meetings of a tontine. Day and TimeOfDay are stored
            // as separate TEXT values. Receiver and TontineRoundWinners are free text, and
            // ReceiverMemberShipId is a nullable integer with no foreign key, so the database does
            // not check any of them against users or participants.
            migrationBuilder.CreateTable(
                name: "TontineRounds",
                columns: table => new
                {
                    TontineRoundId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Day = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TimeOfDay = table.Column<TimeSpan>(type: "TEXT", nullable: false),
                    Location = table.Column<string>(type: "TEXT", nullable: true),
                    Done = table.Column<bool>(type: "INTEGER", nullable: false),
                    Receiver = table.Column<string>(type: "TEXT", nullable: true),
                    TontineRoundWinners = table.Column<string>(type: "TEXT", nullable: true),
                    ReceiverMemberShipId = table.Column<int>(type: "INTEGER", nullable: true),
                    TontineId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Principal key for TontineRoundCashflows.
                    table.PrimaryKey("PK_TontineRounds", x => x.TontineRoundId);
                    // Cascade from Tontines. Deleting a tontine removes its rounds and, through
                    // the next cascade, their round cashflows.
                    table.ForeignKey(
                        name: "FK_TontineRounds_Tontines_TontineId",
                        column: x => x.TontineId,
                        principalTable: "Tontines",
                        principalColumn: "TontineId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Sanctions belong to a customer, a user and a calendar year, and may optionally point
            // at a loan, a tontine or both, since LoanId and TontineId are independently nullable.
            // Amount and AmountRefunded are CLR doubles declared decimal(18,2). No check
            // constraint keeps AmountRefunded at or below Amount. Sanctions must be created after
            // Loans and Tontines because it references both.
            migrationBuilder.CreateTable(
                name: "Sanctions",
                columns: table => new
                {
                    SanctionId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    CalanderYearId = table.Column<int>(type: "INTEGER", nullable: false),
                    SanctionDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    PaymentDeadline = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModificationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IsPaymentCompleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActiv = table.Column<bool>(type: "INTEGER", nullable: false),
                    LoanId = table.Column<int>(type: "INTEGER", nullable: true),
                    TontineId = table.Column<int>(type: "INTEGER", nullable: true),
                    AmountRefunded = table.Column<double>(type: "decimal(18,2)", nullable: false),
                    Reason = table.Column<string>(type: "TEXT", nullable: true),
                    Amount = table.Column<double>(type: "decimal(18,2)", nullable: false)
                },
                constraints: table =>
                {
                    // Principal key for the nullable Cashflows.SanctionId.
                    table.PrimaryKey("PK_Sanctions", x => x.SanctionId);
                    // Cascade from CalanderYears.
                    table.ForeignKey(
                        name: "FK_Sanctions_CalanderYears_CalanderYearId",
                        column: x => x.CalanderYearId,
                        principalTable: "CalanderYears",
                        principalColumn: "CalanderYearId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Customers.
                    table.ForeignKey(
                        name: "FK_Sanctions_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                    // No onDelete, so NoAction: with foreign keys enforced, a loan referenced by a
                    // sanction cannot be deleted on its own, while a sanction with LoanId NULL is
                    // not tied to any loan.
                    table.ForeignKey(
                        name: "FK_Sanctions_Loans_LoanId",
                        column: x => x.LoanId,
                        principalTable: "Loans",
                        principalColumn: "LoanId");
                    // Same NoAction rule for tontines. A referenced tontine blocks its own
                    // deletion unless the sanction goes in the same statement.
                    table.ForeignKey(
                        name: "FK_Sanctions_Tontines_TontineId",
                        column: x => x.TontineId,
                        principalTable: "Tontines",
                        principalColumn: "TontineId");
                    // Cascade from Users, so a user's sanctions are removed with the user.
                    table.ForeignKey(
                        name: "FK_Sanctions_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "UserId",
                        onDelete: ReferentialAction.Cascade);
                });

            // TontineRoundCashflows records money moving in a round for a user. TransferTyp and
            // TontineCashflowType are plain integers with no foreign key, so their allowed values
            // are not limited by the database.
            migrationBuilder.CreateTable(
                name: "TontineRoundCashflows",
                columns: table => new
                {
                    TontineRoundCashflowId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TontineRoundId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    Amount = table.Column<double>(type: "decimal(18,2)", nullable: false),
                    TransationReason = table.Column<string>(type: "TEXT", nullable: false),
                    TransferTyp = table.Column<int>(type: "INTEGER", nullable: false),
                    TontineCashflowType = table.Column<int>(type: "INTEGER", nullable: false),
                    CreationDate = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // Key for round cashflow rows.
                    table.PrimaryKey("PK_TontineRoundCashflows", x => x.TontineRoundCashflowId);
                    // Cascade from TontineRounds, which itself cascades from Tontines.
                    table.ForeignKey(
                        name: "FK_TontineRoundCashflows_TontineRounds_TontineRoundId",
                        column: x => x.TontineRoundId,
                        principalTable: "TontineRounds",
                        principalColumn: "TontineRoundId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Users.
                    table.ForeignKey(
                        name: "FK_TontineRoundCashflows_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "UserId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Cashflows is created last because it references Sanctions. It carries LoanId,
            // SanctionId and TontineId, all nullable, but only SanctionId gets a foreign key, so
            // LoanId and TontineId are not checked against Loans or Tontines. UserId is nullable
            // as in the public-association tables.
            migrationBuilder.CreateTable(
                name: "Cashflows",
                columns: table => new
                {
                    CashflowId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Amount = table.Column<double>(type: "decimal(18,2)", nullable: false),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false),
                    CalanderYearId = table.Column<int>(type: "INTEGER", nullable: false),
                    CashflowGroupId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: true),
                    TransferTyp = table.Column<int>(type: "INTEGER", nullable: false),
                    TransationReason = table.Column<string>(type: "TEXT", nullable: false),
                    Comment = table.Column<string>(type: "TEXT", nullable: true),
                    LoanId = table.Column<int>(type: "INTEGER", nullable: true),
                    SanctionId = table.Column<int>(type: "INTEGER", nullable: true),
                    TontineId = table.Column<int>(type: "INTEGER", nullable: true),
                    CashFlowDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModificationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedBy = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Key for cashflow rows. No table in this migration references it, and
                    // Loans.CashflowId holds such ids without a constraint.
                    table.PrimaryKey("PK_Cashflows", x => x.CashflowId);
                    // Cascade from CalanderYears.
                    table.ForeignKey(
                        name: "FK_Cashflows_CalanderYears_CalanderYearId",
                        column: x => x.CalanderYearId,
                        principalTable: "CalanderYears",
                        principalColumn: "CalanderYearId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from CashflowGroups.
                    table.ForeignKey(
                        name: "FK_Cashflows_CashflowGroups_CashflowGroupId",
                        column: x => x.CashflowGroupId,
                        principalTable: "CashflowGroups",
                        principalColumn: "CashflowGroupId",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Customers.
                    table.ForeignKey(
                        name: "FK_Cashflows_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "CustomerId",
                        onDelete: ReferentialAction.Cascade);
                    // NoAction link: a sanction with cashflows pointing at it cannot be deleted
                    // alone while foreign keys are enforced. The customer and year cascades still
                    // work because they delete those cashflows in the same statement.
                    table.ForeignKey(
                        name: "FK_Cashflows_Sanctions_SanctionId",
                        column: x => x.SanctionId,
                        principalTable: "Sanctions",
                        principalColumn: "SanctionId");
                    // NoAction link to users, as in the public-association tables.
                    table.ForeignKey(
                        name: "FK_Cashflows_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "UserId");
                });

            // SQLite does not create indexes for foreign key columns on its own. These indexes
            // serve joins by parent key and the child-row lookups SQLite performs when a parent
            // row is deleted or its key changes. Every foreign key column defined above gets one,
            // either here or as the leading column of the composite index on CustomerUserMappings.
            migrationBuilder.CreateIndex(
                name: "IX_CalanderYears_CustomerId",
                table: "CalanderYears",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_CashflowGroups_CustomerId",
                table: "CashflowGroups",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_CashflowPublicAssociationHists_CalanderYearId",
                table: "CashflowPublicAssociationHists",
                column: "CalanderYearId");

            migrationBuilder.CreateIndex(
                name: "IX_CashflowPublicAssociationHists_CashflowGroupId",
                table: "CashflowPublicAssociationHists",
                column: "CashflowGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_CashflowPublicAssociationHists_CustomerId",
                table: "CashflowPublicAssociationHists",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_CashflowPublicAssociationHists_UserId",
                table: "CashflowPublicAssociationHists",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_CashflowPublicAssociations_CalanderYearId",
                table: "CashflowPublicAssociations",
                column: "CalanderYearId");

            migrationBuilder.CreateIndex(
                name: "IX_CashflowPublicAssociations_CashflowGroupId",
                table: "CashflowPublicAssociations",
                column: "CashflowGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_CashflowPublicAssociations_CustomerId",
                table: "CashflowPublicAssociations",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_CashflowPublicAssociations_UserId",
                table: "CashflowPublicAssociations",
                column: "UserId");

            // The Cashflows indexes mirror its five foreign keys. LoanId and TontineId have no
            // foreign key and also get no index.
            migrationBuilder.CreateIndex(
                name: "IX_Cashflows_CalanderYearId",
                table: "Cashflows",
                column: "CalanderYearId");

            migrationBuilder.CreateIndex(
                name: "IX_Cashflows_CashflowGroupId",
                table: "Cashflows",
                column: "CashflowGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_Cashflows_CustomerId",
                table: "Cashflows",
                column: "CustomerId");

            // SanctionId is nullable. Rows with NULL are still stored in the index, so it also
            // serves queries for cashflows with no sanction.
            migrationBuilder.CreateIndex(
                name: "IX_Cashflows_SanctionId",
                table: "Cashflows",
                column: "SanctionId");

            migrationBuilder.CreateIndex(
                name: "IX_Cashflows_UserId",
                table: "Cashflows",
                column: "UserId");

            // The three Customers indexes let each lookup-table delete find its customers quickly
            // before cascading to them.
            migrationBuilder.CreateIndex(
                name: "IX_Customers_ContractPackId",
                table: "Customers",
                column: "ContractPackId");

            migrationBuilder.CreateIndex(
                name: "IX_Customers_CurrencyId",
                table: "Customers",
                column: "CurrencyId");

            migrationBuilder.CreateIndex(
                name: "IX_Customers_CustomerTypId",
                table: "Customers",
                column: "CustomerTypId");

            // This separate CustomerId index is needed because the composite unique index below
            // leads with UserId and cannot serve lookups by CustomerId alone.
            migrationBuilder.CreateIndex(
                name: "IX_CustomerUserMappings_CustomerId",
                table: "CustomerUserMappings",
                column: "CustomerId");

            // Enforces one mapping per user and customer. Inserting (UserId 3, CustomerId 7) a
            // second time fails, while (3, 8) is accepted. Because UserId is the leading column,
            // this index also serves lookups by user, so no single-column UserId index is created
            // for this table.
            migrationBuilder.CreateIndex(
                name: "IX_CustomerUserMappings_UserId_CustomerId",
                table: "CustomerUserMappings",
                columns: new[] { "UserId", "CustomerId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Loans_CalanderYearId",
                table: "Loans",
                column: "CalanderYearId");

            migrationBuilder.CreateIndex(
                name: "IX_Loans_CustomerId",
                table: "Loans",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Loans_UserId",
                table: "Loans",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_LoanTypes_CustomerId",
                table: "LoanTypes",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_LoanTypes_PeriodTypeId",
                table: "LoanTypes",
                column: "PeriodTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_ReportArchivs_CustomerId",
                table: "ReportArchivs",
                column: "CustomerId");

            // The five Sanctions indexes cover its cascade and NoAction foreign keys. LoanId and
            // TontineId matter most here, since every delete of a loan or tontine must check them.
            migrationBuilder.CreateIndex(
                name: "IX_Sanctions_CalanderYearId",
                table: "Sanctions",
                column: "CalanderYearId");

            migrationBuilder.CreateIndex(
                name: "IX_Sanctions_CustomerId",
                table: "Sanctions",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Sanctions_LoanId",
                table: "Sanctions",
                column: "LoanId");

            migrationBuilder.CreateIndex(
                name: "IX_Sanctions_TontineId",
                table: "Sanctions",
                column: "TontineId");

            migrationBuilder.CreateIndex(
                name: "IX_Sanctions_UserId",
                table: "Sanctions",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_TontineParticipants_TontineId",
                table: "TontineParticipants",
                column: "TontineId");

            migrationBuilder.CreateIndex(
                name: "IX_TontineParticipants_UserId",
                table: "TontineParticipants",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_TontineRoundCashflows_TontineRoundId",
                table: "TontineRoundCashflows",
                column: "TontineRoundId");

            migrationBuilder.CreateIndex(
                name: "IX_TontineRoundCashflows_UserId",
                table: "TontineRoundCashflows",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_TontineRounds_TontineId",
                table: "TontineRounds",
                column: "TontineId");

            // The Tontines indexes back the three cascade paths into it from Customers,
            // Frequencies and TontineTypes.
            migrationBuilder.CreateIndex(
                name: "IX_Tontines_CustomerId",
                table: "Tontines",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Tontines_FrequencyId",
                table: "Tontines",
                column: "FrequencyId");

            migrationBuilder.CreateIndex(
                name: "IX_Tontines_TontineTypeId",
                table: "Tontines",
                column: "TontineTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_TransactionTyps_CustomerId",
                table: "TransactionTyps",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_TransactionTyps_TransferTypeId",
                table: "TransactionTyps",
                column: "TransferTypeId");

            // Email is unique but nullable. SQLite treats NULLs as distinct in a unique index, so
            // any number of users may have no email, but two users with the same non-NULL email
            // are rejected. The column uses the default BINARY collation, so addresses that differ
            // only in letter case count as different.
            migrationBuilder.CreateIndex(
                name: "IX_Users_Email",
                table: "Users",
                column: "Email",
                unique: true);

            // Login is required and unique under BINARY collation. "Admin" and "admin" can
            // therefore exist side by side, while inserting the same exact string twice fails.
            migrationBuilder.CreateIndex(
                name: "IX_Users_Login",
                table: "Users",
                column: "Login",
                unique: true);

            // PhoneNumer follows the Email rule: NULLs may repeat, equal non-NULL strings may not.
            // The values are compared as text, so differently formatted versions of one number
            // count as distinct.
            migrationBuilder.CreateIndex(
                name: "IX_Users_PhoneNumer",
                table: "Users",
                column: "PhoneNumer",
                unique: true);
        }

        /// <summary>
        /// Rollback of the initial schema: drops every table this migration creates, so all data is
        /// lost. Order matters because a table must go before any table whose key it references;
        /// reordering can make a drop fail on a foreign key.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Null schema means each table is dropped from the default schema.
            migrationBuilder.DropTable("CashflowPublicAssociationHists", (string)null);
            // No foreign key runs between this table and its history table, so the two can be
            // dropped in either order, as long as both go before CashflowGroups, Customers,
            // CalanderYears and Users.
            migrationBuilder.DropTable("CashflowPublicAssociations", (string)null);
            // Child tables that point at CashflowGroups, Sanctions, TontineRounds, Loans and the
            // other lookup tables are dropped ahead of them.
            migrationBuilder.DropTable("Cashflows", (string)null);
            // Mappings are dropped before both Users and Customers, which they reference.
            migrationBuilder.DropTable("CustomerUserMappings", (string)null);
            // GlobalAppConfigurations has no foreign keys in either direction, so its place in the
            // sequence does not matter.
            migrationBuilder.DropTable("GlobalAppConfigurations", (string)null);
            // LoanTypes goes before PeriodTypes, which it references.
            migrationBuilder.DropTable("LoanTypes", (string)null);
            // ReportArchivs only references Customers, which is dropped near the end.
            migrationBuilder.DropTable("ReportArchivs", (string)null);
            // Participants are dropped before Tontines and Users.
            migrationBuilder.DropTable("TontineParticipants", (string)null);
            // Round cashflows are dropped before TontineRounds, which they reference.
            migrationBuilder.DropTable("TontineRoundCashflows", (string)null);
            // TransactionTyps goes before TransferTypes and Customers.
            migrationBuilder.DropTable("TransactionTyps", (string)null);
            // CashflowGroups can go now because Cashflows and both public-association tables, the
            // only tables referencing it, are already gone.
            migrationBuilder.DropTable("CashflowGroups", (string)null);
            // Sanctions follows Cashflows, which referenced it, and precedes Loans and Tontines,
            // which it references.
            migrationBuilder.DropTable("Sanctions", (string)null);
            // PeriodTypes is free to drop once LoanTypes is gone.
            migrationBuilder.DropTable("PeriodTypes", (string)null);
            // TontineRounds follows its round cashflows and precedes Tontines.
            migrationBuilder.DropTable("TontineRounds", (string)null);
            // TransferTypes is free once TransactionTyps is gone.
            migrationBuilder.DropTable("TransferTypes", (string)null);
            // Loans can go after Sanctions, whose LoanId pointed at it.
            migrationBuilder.DropTable("Loans", (string)null);
            // Tontines follows participants, rounds and sanctions, and precedes Frequencies and
            // TontineTypes.
            migrationBuilder.DropTable("Tontines", (string)null);
            // CalanderYears follows every table that referenced a year: loans, sanctions,
            // cashflows and both public-association tables.
            migrationBuilder.DropTable("CalanderYears", (string)null);
            // Users is dropped only after all tables with a UserId foreign key are gone.
            migrationBuilder.DropTable("Users", (string)null);
            // Frequencies is free once Tontines is gone.
            migrationBuilder.DropTable("Frequencies", (string)null);
            // TontineTypes is free for the same reason.
            migrationBuilder.DropTable("TontineTypes", (string)null);
            // Customers and the type and currency tables come last since earlier tables depend on
            // them.
            migrationBuilder.DropTable("Customers", (string)null);
            // ContractPacks follows Customers, its only dependent.
            migrationBuilder.DropTable("ContractPacks", (string)null);
            // Currencies follows Customers as well.
            migrationBuilder.DropTable("Currencies", (string)null);
            // CustomerTyps is the last table dropped, leaving the database with none of the tables
            // this migration created.
            migrationBuilder.DropTable("CustomerTyps", (string)null);
        }
    }
}
