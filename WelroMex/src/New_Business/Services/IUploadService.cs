/*
 * Queries existing upload tasks and creates new ones without arguments.
 */
using System.Linq;

namespace WelroMex.New_Business.Services
{
    public interface IUploadService
    {
        IQueryable<UploadTask> GetUploadTasks();
        UploadTask CreateUploadTask();
    }
}
