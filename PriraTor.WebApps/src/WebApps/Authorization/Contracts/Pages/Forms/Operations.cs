namespace PriraTor.WebApps.Authorization.Contracts.Pages.Forms
{
    /// <summary>
    /// The forms page operations under the names some callers use.
    /// </summary>
    public static class Operations
    {
        public static class ForPage
        {
            public const string View = FormsOperations.View;

            public const string Create = FormsOperations.Create;
        }

        public static class Forms
        {
            public static class Page
            {
                public const string View = FormsOperations.View;
            }
        }
    }
}
