/*
 * Gives controllers one entry point for creating each scanner and scan-session action. The
 * constructor keeps one factory delegate per action type. Each public method passes its ids, plus
 * the request model for connections, straight to the matching delegate and returns the new action.
 * Nothing is cached or validated here; whether an id exists is decided by the created action's own
 * lookup step, which answers Not Found.
 */
using WelroMex.WebAPI.Actions.Scanner;

namespace WelroMex.WebAPI.Actions
{
    public class ScannerActionFactory
    {
        /// <summary>
        /// This delegate builds PostCreateScannerConnectionAction, whose step starts a new scan
        /// session on the scanner instance.
        /// </summary>
        private readonly PostCreateScannerConnectionAction.Factory _getScannerConnectionActionFactory;
        private readonly PostStartScanAction.Factory _postStartScanActionFactory;
        private readonly GetSessionStatusAction.Factory _getSessionStatusActionFactory;
        private readonly GetSessionPageThumbnailAction.Factory _getSessionPageThumbnailActionFactory;
        private readonly PostStopScanAction.Factory _postStopScanActionFactory;
        private readonly DeleteRemoveScannedPageAction.Factory _deleteRemoveScannedPageActionFactory;
        private readonly PostFinishScanAction.Factory _postFinishScanActionFactory;
        private readonly DeleteDisposeScannerSessionAction.Factory _deleteDisposeScannerSessionFactory;
        private readonly GetAvailableSettingsAction.Factory _getAvailableSettingsActionFactory;

        /// <summary>
        /// All nine delegates are resolved by the container, so adding an action means adding both
        /// a constructor parameter and a field.
        /// </summary>
        public ScannerActionFactory(PostCreateScannerConnectionAction.Factory getScannerConnectionActionFactory,
            PostStartScanAction.Factory postStartScanActionFactory, 
            GetSessionStatusAction.Factory getSessionStatusActionFactory,
            GetSessionPageThumbnailAction.Factory getSessionPageThumbnailActionFactory,
            PostStopScanAction.Factory postStopScanActionFactory,
            DeleteRemoveScannedPageAction.Factory deleteRemoveScannedPageActionFactory,
            PostFinishScanAction.Factory postFinishScanActionFactory,
            DeleteDisposeScannerSessionAction.Factory deleteDisposeScannerSessionFactory,
            GetAvailableSettingsAction.Factory getAvailableSettingsActionFactory)
        {
            // The delegates are stored as given; none is checked for null here.
            _getScannerConnectionActionFactory = getScannerConnectionActionFactory;
            _postStartScanActionFactory = postStartScanActionFactory;
            _getSessionStatusActionFactory = getSessionStatusActionFactory;
            _getSessionPageThumbnailActionFactory = getSessionPageThumbnailActionFactory;
            _postStopScanActionFactory = postStopScanActionFactory;
            _deleteRemoveScannedPageActionFactory = deleteRemoveScannedPageActionFactory;
            _postFinishScanActionFactory = postFinishScanActionFactory;
            _deleteDisposeScannerSessionFactory = deleteDisposeScannerSessionFactory;
            _getAvailableSettingsActionFactory = getAvailableSettingsActionFactory;
        }

        /// <summary>
        /// scannerId becomes the instance id that ScannerInstanceAction looks up. The model's
        /// ForceConnection flag is passed on to the scanner service as the force argument.
        /// </summary>
        public PostCreateScannerConnectionAction GetScannerConnectionAction(string scannerId, PostCreateScannerConnectionRequestModel model) =>
            _getScannerConnectionActionFactory.Invoke(scannerId, model);

        public PostStartScanAction PostStartScanAction(string sessionId) =>
            _postStartScanActionFactory.Invoke(sessionId);

        public GetSessionStatusAction GetSessionStatusAction(string sessionId) =>
            _getSessionStatusActionFactory.Invoke(sessionId);

        /// <summary>
        /// Two ids are needed: sessionId for the base session lookup and pageId for fetching the
        /// page inside the action.
        /// </summary>
        public GetSessionPageThumbnailAction GetPageThumbnail(string sessionId, string pageId) =>
            _getSessionPageThumbnailActionFactory.Invoke(sessionId, pageId);

        public PostStopScanAction PostStopScanAction(string sessionId) =>
            _postStopScanActionFactory.Invoke(sessionId);

        /// <summary>
        /// sessionId selects the session through the base lookup, and pageId names the page deleted
        /// from it.
        /// </summary>
        public DeleteRemoveScannedPageAction DeleteRemoveScannedPage(string sessionId, string pageId) =>
            _deleteRemoveScannedPageActionFactory.Invoke(sessionId, pageId);

        public PostFinishScanAction PostFinishScan(string sessionId) =>
            _postFinishScanActionFactory.Invoke(sessionId);

        /// <summary>
        /// The returned action finishes scanning on the session and then disposes it.
        /// </summary>
        public DeleteDisposeScannerSessionAction DeleteScannerSession(string sessionId) =>
            _deleteDisposeScannerSessionFactory.Invoke(sessionId);

        /// <summary>
        /// The argument is a scanner instance id, not a session id, because
        /// GetAvailableSettingsAction derives from ScannerInstanceAction.
        /// </summary>
        public GetAvailableSettingsAction GetAvailableSettings(string scannerId) =>
            _getAvailableSettingsActionFactory.Invoke(scannerId);
    }
}
