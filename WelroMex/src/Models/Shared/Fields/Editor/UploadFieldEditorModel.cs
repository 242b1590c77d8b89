/*
 * Wraps an upload field model for the editor. Unlike the page separator wrapper, it always holds a
 * non-null model.
 */
namespace WelroMex.Models.Shared.Fields.Editor
{
    public class UploadFieldEditorModel
    {
        public UploadFieldEditorModel(UploadFieldModel uploadField)
        {
            // A null argument, as used by Empty, becomes a blank model, so UploadField is never
            // null.
            if (uploadField == null)
            {
                UploadField = new UploadFieldModel();
                return;
            }

            UploadField = uploadField;
        }

        public UploadFieldModel UploadField { get; private set; }

        public static UploadFieldEditorModel Empty
        {
            get { return new UploadFieldEditorModel(null); }
        }
    }
}
