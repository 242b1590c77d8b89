/*
 * Wraps a page separator model for the editor. Empty wraps null and creates no blank model.
 */
namespace WelroMex.Models.Shared.Fields.Editor
{
    public class PageSeperatorEditorModel
    {
        public PageSeperatorEditorModel(PageSeperatorModel seperator)
        {
            Seperator = seperator;
        }

        public PageSeperatorModel Seperator { get; }

        public static PageSeperatorEditorModel Empty => new PageSeperatorEditorModel(null);
    }
}
