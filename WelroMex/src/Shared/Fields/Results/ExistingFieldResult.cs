using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
    class ExistingFieldResult : BaseFieldResult<ExistingField>
    {
        public ExistingFieldResult(ExistingField field) : base(field) { }
        /// <summary>
        /// Hides the base Value with a string; reading through the base type gets the base member.
        /// </summary>
        public new string Value { get; internal set; }
    }
}
