/*
 * Stores and reads Transaction objects in the SQLite Transactions table through short-lived
 * TransactionsContext instances. toRecord flattens a transaction's charge, source and response
 * into one TransactionRecord row, and fromRecord rebuilds the nested objects from that row. The
 * partial writeData and readData hooks carry the response's Data to and from the row's JSON
 * column. Reads use no tracking, because the records are only copied out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Payments.Charge;
using Serilog;

namespace PriraTor.WebApps.Payments.Transactions
{
    /// <summary>
    /// Transactions kept in the SQLite database of the connection string; each call opens its own context.
    /// </summary>
    public partial class SqliteTransactionRepository : ITransactionRepository
    {
        private readonly string _connectionString;
        private readonly ILogger _logger = Log.ForContext<SqliteTransactionRepository>();

        public SqliteTransactionRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// transaction.Charge and Response must not be null, since toRecord reads them without
        /// checks. A repeated Id fails on the primary key when saving.
        /// </summary>
        public async Task Add(Transaction transaction)
        {
            using (var context = new TransactionsContext(_connectionString))
            {
                context.Transactions.Add(toRecord(transaction));
                await context.SaveChangesAsync();
            }

            // Logged only after the save has succeeded.
            _logger.Debug("Transaction {transactionId} stored", transaction.Id);
        }

        public async Task<Transaction> Get(Guid id)
        {
            using (var context = new TransactionsContext(_connectionString))
            {
                // Id is the primary key, so at most one row can match and SingleOrDefault cannot
                // find several.
                var record = await context.Transactions.AsNoTracking().SingleOrDefaultAsync(t => t.Id == id);
                return record == null ? null : fromRecord(record);
            }
        }

        public async Task<IEnumerable<Transaction>> List(int skip, int take, Guid? instanceId)
        {
            using (var context = new TransactionsContext(_connectionString))
            {
                // A null instanceId makes the filter true for every row. Ordering comes before
                // Skip and Take, so skip 20 and take 10 give the 21st to 30th newest transactions.
                var records = await context.Transactions.AsNoTracking()
                    .Where(t => instanceId == null || t.InstanceId == instanceId)
                    .OrderByDescending(t => t.Timestamp)
                    .Skip(skip)
                    .Take(take)
                    .ToListAsync();
                // Converted into a list, so callers get finished objects rather than a deferred
                // query.
                return records.Select(fromRecord).ToList();
            }
        }

        public async Task<long> Count()
        {
            using (var context = new TransactionsContext(_connectionString))
            {
                return await context.Transactions.LongCountAsync();
            }
        }

        /// <summary>
        /// A null Source gives a null PageId; all other columns come straight from Charge and
        /// Response.
        /// </summary>
        private static TransactionRecord toRecord(Transaction transaction)
        {
            var record = new TransactionRecord
            {
                Id = transaction.Id,
                InstanceId = transaction.InstanceId,
                Timestamp = transaction.Timestamp,
                Amount = transaction.Charge.Amount,
                Currency = transaction.Charge.Currency,
                Type = transaction.Charge.Type,
                PageId = transaction.Source?.PageId,
                Success = transaction.Response.Success,
                Reference = transaction.Response.Reference,
                Message = transaction.Response.Message,
                ResponseCode = transaction.Response.ResponseCode
            };
            // Runs after the columns are set. With no implementing part the call would be dropped
            // and Data would stay null.
            writeData(transaction.Response, record);
            return record;
        }

        /// <summary>
        /// A new ChargeSource is always built, so a transaction read back never has a null Source,
        /// even when PageId is null.
        /// </summary>
        private static Transaction fromRecord(TransactionRecord record)
        {
            var response = new ChargeResponse
            {
                Success = record.Success,
                Reference = record.Reference,
                Message = record.Message,
                ResponseCode = record.ResponseCode
            };
            // Fills response.Data from the row's JSON column through the Metadata part.
            readData(record, response);

            return new Transaction
            {
                Id = record.Id,
                InstanceId = record.InstanceId,
                Timestamp = record.Timestamp,
                Charge = new ChargeDetails { Amount = record.Amount, Currency = record.Currency, Type = record.Type },
                Source = new ChargeSource { PageId = record.PageId },
                Response = response
            };
        }

        /// <summary>
        /// These static partial methods are implemented in the Metadata part of this class.
        /// </summary>
        static partial void writeData(ChargeResponse response, TransactionRecord record);

        static partial void readData(TransactionRecord record, ChargeResponse response);
    }
}
