/*
 * Serves upload tasks from the injected EwaDatabase, yielding one UploadTask per record it
 * returns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelroMex.New_Business.Services
{
    public class DbUploadRepository : IUploadRepository
    {
        private readonly EwaDatabase _database;

        public DbUploadRepository(EwaDatabase database)
        {
            _database = database;
        }

        public async Task<IEnumerable<UploadTask>> GetUploadTasks()
        {
            var uploadTasks = await _database.GetUploadTasks(null);
            // Select is lazy, so each UploadTask is built only when the caller enumerates the
            // result.
            return uploadTasks.Select(dto => new UploadTask());
        }
    }
}
