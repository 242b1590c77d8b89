/*
 * Stages one stored file for a remote upload and reports where the pipeline goes next. Execute
 * copies the file's subject and an XML metadata document into a fresh temporary folder, uploads
 * every file in that folder, and deletes the folder whether or not the upload succeeded. The
 * stage's ReturnType decides the result flags and whether a next stage is resolved. Execute stores
 * the caller's logger in the shared _logger field, so all the helpers log through it.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Processing.PreProcessing;
using PriraTor.WebApps.Indexing.Processing.Processing;
using PriraTor.WebApps.Indexing.Services;
using WelroMex.Administration;
using PriraTor.WebApps.Integrations.PriraTor;
using Serilog;
using Pages = PriraTor.WebApps.Administration.Pages;

namespace WelroMex.Indexing.PreProcessing.Executors
{
  internal class PriraTorPreProcessingStageExecutor : IExternalPreProcessorStageExecutor
  {
    private readonly IFileStorageRepository _fileRepository;
    private readonly IBundleMetadataStrategy _metadataExportStrategy;
    private readonly IPriraTorServerUploadFacade _uploadFacade;
    private readonly IStageResolverHelper _stageResolver;
    private readonly IFileSystem _filesystem;
    private readonly SettingsManager _settingsManager;
    /// <summary>
    /// Used only until Execute replaces it with the caller's logger.
    /// </summary>
    private ILogger _logger = Log.ForContext<PriraTorPreProcessingStageExecutor>();

    public PriraTorPreProcessingStageExecutor(IFileStorageRepository fileRepository, IBundleMetadataStrategy metadataExportStrategy, IStageResolverHelper stageResolver, IFileSystem filesystem, SettingsManager settingsManager, IPriraTorServerUploadFacade uploadFacade)
    {
      _fileRepository = fileRepository;
      _metadataExportStrategy = metadataExportStrategy;
      _stageResolver = stageResolver;
      _filesystem = filesystem;
      _settingsManager = settingsManager;
      _uploadFacade = uploadFacade;
    }

    public async Task<PreProcessorStageExecutionResult> Execute(PreProcessorStageContext context, ILogger logger, CancellationToken ct)
    {
      _logger = logger;
      // Any other stage type is a setup error, so it throws instead of returning an error result.
      if (!(context.Stage is Pages.Indexing.Processing.PriraTorServerStage stage))
      {
        throw new System.InvalidOperationException("Stage configuration is not valid");
      }

      var files = await getFiles(context);

      try
      {
        await sendToServer(stage, files, CancellationToken.None);
      }
      catch (System.Exception e)
      {
        _logger.Error(e, "Failed to upload to PriraTor server");

        // A failed upload never moves on to another stage, but it keeps the External and Splits
        // flags the stage would have had.
        return new PreProcessorStageExecutionResult(context.StageId)
        {
          NextStage = null,
          External = stage.ReturnType != Pages.Indexing.Processing.PriraTorServerStage.ReturnTypes.None,
          Splits = stage.ReturnType == Pages.Indexing.Processing.PriraTorServerStage.ReturnTypes.Multiple,
          IsError = true,
        };
      }
      finally
      {
        // Runs after both success and failure, so the temporary folder is removed before either
        // result is returned.
        await cleanUp(files);
      }
      
      
      // With ReturnType None, the job counts as indexed here and has no next stage. With any other
      // value, it is marked External and handed to the resolver's next stage. Only Multiple sets
      // Splits.
      var result = new PreProcessorStageExecutionResult(context.StageId)
      {
        NextStage = stage.ReturnType != Pages.Indexing.Processing.PriraTorServerStage.ReturnTypes.None ? _stageResolver.GetNextStage(context) : null,
        External = stage.ReturnType != Pages.Indexing.Processing.PriraTorServerStage.ReturnTypes.None,
        IsIndexed = stage.ReturnType == Pages.Indexing.Processing.PriraTorServerStage.ReturnTypes.None,
        Splits = stage.ReturnType == Pages.Indexing.Processing.PriraTorServerStage.ReturnTypes.Multiple,
        IsError = false,
      };

      return result;
    }

    private Task cleanUp(DirectoryInfoBase files)
    {
      // Deletes the folder and its contents. Any failure is only logged, so cleanup never hides
      // the upload's own outcome.
      try
      {
        _logger.Debug("Cleaning up temporary directory {path}", files.FullName);
        files.Delete(true);
      }
      catch (System.Exception e)
      {
        _logger.Error(e, "Failed to clean up files");
      }

      return Task.CompletedTask;
    }

    private async Task sendToServer(Pages.Indexing.Processing.PriraTorServerStage context, DirectoryInfoBase files, CancellationToken cancellationToken)
    {
      _logger.Debug("Uploading to PriraTor Server");

      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();

      try
      {
        _logger.Debug($"Attempting to upload file to target {context.TargetId} using routeId {context.RouteId.GetValueOrDefault()} or routeName {context.RouteName}");

        // A null RouteId becomes 0, and the name is sent with it. GetFiles lists the folder's
        // top-level files: the subject and its metadata XML.
        await _uploadFacade.Upload(context.TargetId, new TargetRoute{Id = context.RouteId.GetValueOrDefault(), Name = context.RouteName}, files.GetFiles(), cancellationToken);

      }
      catch (System.Exception ex)
      {
        stopwatch.Stop();
        _logger.Warning(ex, "PriraTor Server upload failed in {time}", stopwatch.Elapsed.ToString("c"));
        // Rethrows with the original stack, so Execute can log it and build the error result.
        throw;
      }

      stopwatch.Stop();
      _logger.Debug("Successfully uploaded file and XML. Took {time}", stopwatch.Elapsed.ToString("c"));
    }

    private async Task<DirectoryInfoBase> getFiles(PreProcessorStageContext context)
    {
      var dir = createTemporaryDirectory();
      _logger.Debug("Created temporary directory {path}", dir.FullName);

      _logger.Debug("Getting file {fileId}", context.FileId);
      var file = _fileRepository.Get(context.FileId);
      // The subject is written first because its output name decides the metadata file's name.
      var outputName = await writeSubject(context, file, dir);

      await writeMetadata(dir, outputName, file, context.JobId.ToString("D"));
      

      _logger.Debug("Output done!");

      return dir;
    }

    private async Task writeMetadata(DirectoryInfoBase dir, string outputName, IFile file, string jobId)
    {
      _logger.Debug("Writing output metadata");
      var xDocument = default(XDocument);
      using (MemoryStream ms = new MemoryStream())
      {
        _metadataExportStrategy.Write(file, ms, null);
        // The strategy leaves the stream positioned at its end, so it is rewound before loading.
        ms.Position = 0;
        xDocument = XDocument.Load(ms);
        
        // If the settings chain is null at any point, EwaUrl is written as an empty element
        // instead of failing.
        xDocument.Root.Add(new XElement("Indexing-Pipeline", new XElement("JobId", jobId), new XElement("EwaUrl", _settingsManager?.Cached?.NotificationSettings?.EmailUrl)));
      }
      // For example, the subject "<jobId>.pdf" gets "<jobId>.xml", while a subject "<jobId>.xml"
      // gets "<jobId>.metadata.xml".
      var fileName = _filesystem.Path.Combine(dir.FullName, _filesystem.Path.ChangeExtension(outputName, "xml"));
      if (string.Equals(_filesystem.Path.GetExtension(outputName), ".xml", System.StringComparison.OrdinalIgnoreCase))
      {
        fileName = _filesystem.Path.Combine(dir.FullName, _filesystem.Path.ChangeExtension(outputName, "metadata.xml"));
      }
      // CreateNew throws if the file already exists. The folder is a fresh GUID directory, so a
      // clash is only possible if the subject's extension is itself "xml", and that case gets a
      // distinct metadata name.
      using (var stream = _filesystem.FileStream.Create(fileName, FileMode.CreateNew))
      {
        xDocument.Save(stream);
        _logger.Verbose("Path: {path}", fileName);
      }
    }

    private async Task<string> writeSubject(PreProcessorStageContext context, IFile file, DirectoryInfoBase dir)
    {
      _logger.Debug("Writing output subject");
      // The subject is renamed to the job id and keeps only its original extension. For example,
      // "scan.pdf" becomes "<jobId>.pdf".
      var outputName = _filesystem.Path.ChangeExtension(context.JobId.ToString(), _filesystem.Path.GetExtension(file.Subject.Name));
      _logger.Verbose("Path: {path}", outputName);
      var targetFileName = _filesystem.Path.Combine(dir.FullName, outputName);
      // CreateNew cannot clash here because the folder was just created empty.
      using (Stream fileStream = _filesystem.FileStream.Create(targetFileName, FileMode.CreateNew))
      using (Stream subjectStream = file.Subject.Open())
      {
        await subjectStream.CopyToAsync(fileStream);
      }

      return outputName;
    }

    private DirectoryInfoBase createTemporaryDirectory()
    {
      _logger.Debug("Creating temporary directory for accumulating files for upload to PriraTor Server");
      // A new GUID name per call keeps concurrent executions from sharing a folder.
      string tempDirectoryPath = _filesystem.Path.Combine(_filesystem.Path.GetTempPath(), System.Guid.NewGuid().ToString("D"));
      var directoryInfo = _filesystem.DirectoryInfo.FromDirectoryName(tempDirectoryPath);
      directoryInfo.Create();
      _logger.Debug("Created direcotory {path}", directoryInfo.FullName);

      return directoryInfo;
    }
  }
}
