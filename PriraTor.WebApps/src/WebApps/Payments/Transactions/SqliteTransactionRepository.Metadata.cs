using Newtonsoft.Json;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Payments.Charge;

namespace PriraTor.WebApps.Payments.Transactions
{
    /// <summary>
    /// The provider's response data is kept as JSON that names the classes of its values, so it
    /// comes back as what it was.
    /// </summary>
    public partial class SqliteTransactionRepository
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        static partial void writeData(ChargeResponse response, TransactionRecord record)
        {
            record.Data = response.Data == null
                ? null
                : JsonConvert.SerializeObject(response.Data, typeof(IMetadataCollection), JsonSettings);
        }

        static partial void readData(TransactionRecord record, ChargeResponse response)
        {
            response.Data = record.Data == null
                ? null
                : JsonConvert.DeserializeObject<IMetadataCollection>(record.Data, JsonSettings);
        }
    }
}
