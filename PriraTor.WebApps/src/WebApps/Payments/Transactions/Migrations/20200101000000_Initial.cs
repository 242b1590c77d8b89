/*
 * Creates the Transactions table, with one row per charge and an index on Timestamp, and drops it
 * again on the way down. The column types follow the mapping in TransactionsContext: Timestamp is
 * a long because of the binary DateTimeOffset conversion, and Type is a non-null string because
 * the charge type is stored by name.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace PriraTor.WebApps.Payments.Transactions.Migrations
{
    /// <summary>
    /// Ties the migration to TransactionsContext, so MigrateAsync on that context applies it.
    /// </summary>
    [DbContext(typeof(TransactionsContext))]
    [Migration("20200101000000_Initial")]
    public class Initial : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Transactions",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    InstanceId = table.Column<Guid>(nullable: false),
                    Timestamp = table.Column<long>(nullable: false),
                    Amount = table.Column<decimal>(nullable: false),
                    Currency = table.Column<string>(nullable: true),
                    Type = table.Column<string>(nullable: false),
                    PageId = table.Column<string>(nullable: true),
                    Success = table.Column<bool>(nullable: false),
                    Reference = table.Column<string>(nullable: true),
                    Message = table.Column<string>(nullable: true),
                    ResponseCode = table.Column<int>(nullable: true),
                    Data = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Transactions", x => x.Id));

            // Serves List, which orders by Timestamp, newest first.
            migrationBuilder.CreateIndex("IX_Transactions_Timestamp", "Transactions", "Timestamp");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes away together with the table.
            migrationBuilder.DropTable("Transactions");
        }
    }
}
