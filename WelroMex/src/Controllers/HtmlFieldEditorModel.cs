using WelroMex.Models.Shared.Fields;

namespace WelroMex.Controllers
{
    /// <summary>
    ///     Provides additional meta-information about an HTML field (ones which can be updated) to the
    ///     view
    /// </summary>
    public class HtmlFieldEditorModel
    {
        /// <summary>
        /// Wraps the field as given; Empty builds a new editor around HtmlFieldModel.Empty on every
        /// read.
        /// </summary>
        public HtmlFieldEditorModel(HtmlFieldModel htmlField)
        {
            HtmlField = htmlField;
        }

        public HtmlFieldModel HtmlField { get; private set; }

        /// <summary>
        ///     An empty field for initialization of new fields
        /// </summary>
        public static HtmlFieldEditorModel Empty => new HtmlFieldEditorModel(HtmlFieldModel.Empty);
    }
}
