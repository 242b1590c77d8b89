using System;
using System.IO;
using Serilog;
using Serilog.Core;

namespace PriraTor.WebApps.Indexing
{
    /// <summary>
    /// The logs of pre-processing jobs.
    /// </summary>
    public interface IPreProcessingRepository
    {
        /// <summary>
        /// The job's log; an empty stream when the job wrote none.
        /// </summary>
        Stream GetLog(Guid jobId);

        string GetLogPath(Guid jobId);
    }

    /// <summary>
    /// Keeps each job's log as "{jobId}.log" in one folder.
    /// </summary>
    public class FilesystemProcessingRepository : IPreProcessingRepository
    {
        private readonly string _directory;

        public FilesystemProcessingRepository(string directory)
        {
            _directory = directory;
        }

        public Stream GetLog(Guid jobId)
        {
            var path = GetLogPath(jobId);
            if (!File.Exists(path))
                return new MemoryStream();

            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public string GetLogPath(Guid jobId) => Path.Combine(_directory, jobId.ToString("D") + ".log");
    }

    public interface IJobLoggerFactory
    {
        /// <summary>
        /// A logger writing to the job's log as well as to the application log; dispose it when the
        /// job ends.
        /// </summary>
        Logger Create(Guid jobId);
    }

    public class JobLoggerFactory : IJobLoggerFactory
    {
        private readonly IPreProcessingRepository _repository;

        public JobLoggerFactory(IPreProcessingRepository repository)
        {
            _repository = repository;
        }

        public Logger Create(Guid jobId)
        {
            var path = _repository.GetLogPath(jobId);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .Enrich.WithProperty("jobId", jobId)
                .WriteTo.File(path, shared: true)
                .WriteTo.Logger(Log.Logger)
                .CreateLogger();
        }
    }
}
