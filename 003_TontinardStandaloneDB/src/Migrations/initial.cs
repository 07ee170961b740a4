using Microsoft.EntityFrameworkCore.Migrations;

namespace TontinardStandaloneDB.Migrations
{
    public partial class initial : Migration
    {
        /// <summary>
        /// Rollback of the initial schema: drops every table this migration creates, so all data is
        /// lost. Order matters because a table must go before any table whose key it references;
        /// reordering can make a drop fail on a foreign key.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Null schema means each table is dropped from the default schema.
            migrationBuilder.DropTable("CashflowPublicAssociationHists", (string)null);
            migrationBuilder.DropTable("CashflowPublicAssociations", (string)null);
            // Child tables that point at CashflowGroups, Sanctions, TontineRounds, Loans and the
            // other lookup tables are dropped ahead of them.
            migrationBuilder.DropTable("Cashflows", (string)null);
            migrationBuilder.DropTable("CustomerUserMappings", (string)null);
            migrationBuilder.DropTable("GlobalAppConfigurations", (string)null);
            migrationBuilder.DropTable("LoanTypes", (string)null);
            migrationBuilder.DropTable("ReportArchivs", (string)null);
            migrationBuilder.DropTable("TontineParticipants", (string)null);
            migrationBuilder.DropTable("TontineRoundCashflows", (string)null);
            migrationBuilder.DropTable("TransactionTyps", (string)null);
            migrationBuilder.DropTable("CashflowGroups", (string)null);
            migrationBuilder.DropTable("Sanctions", (string)null);
            migrationBuilder.DropTable("PeriodTypes", (string)null);
            migrationBuilder.DropTable("TontineRounds", (string)null);
            migrationBuilder.DropTable("TransferTypes", (string)null);
            migrationBuilder.DropTable("Loans", (string)null);
            migrationBuilder.DropTable("Tontines", (string)null);
            migrationBuilder.DropTable("CalanderYears", (string)null);
            migrationBuilder.DropTable("Users", (string)null);
            migrationBuilder.DropTable("Frequencies", (string)null);
            migrationBuilder.DropTable("TontineTypes", (string)null);
            // Customers and the type and currency tables come last since earlier tables depend on
            // them.
            migrationBuilder.DropTable("Customers", (string)null);
            migrationBuilder.DropTable("ContractPacks", (string)null);
            migrationBuilder.DropTable("Currencies", (string)null);
            migrationBuilder.DropTable("CustomerTyps", (string)null);
        }
    }
}
