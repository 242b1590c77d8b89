/*
 * Result carrying only a field id, used where a field has no value to translate.
 */
using WelroMex.Shared.Fields;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    public class EmptyResult : IFieldResult
    {
        public EmptyResult(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
