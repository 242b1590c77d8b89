/*
 * Result types for form fields, each built from its field definition and carrying submitted data
 * in properties that only this assembly can set. All of them derive from BaseFieldResult, which
 * keeps just the field's FieldName as Id. Custom fields are handled in two ways. Subclasses of
 * CustomFieldResultBase are each bound to one FieldTypes value and reject a CustomField of any
 * other type during construction. CustomFieldResult accepts any custom field and records its type.
 * Grid results nest further results, one array per row.
 */
using System;
using WelroMex.Models;
using WelroMex.Models.Settings.Fields;
using static WelroMex.Helpers;

namespace WelroMex.New_Business.Forms.Fields.Results
{
    public sealed class BrowseFieldResult : BaseFieldResult<BrowseField>
    {
        public BrowseFieldResult(BrowseField field)
            : base(field)
        {
        }

        public string Value { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    public sealed class UserInfoFieldResult : BaseFieldResult<UserInfoField>
    {
        public UserInfoFieldResult(UserInfoField field)
            : base(field)
        {
        }

        public string Value { get; internal set; }
    }

    public sealed class SignatureFieldResult : BaseFieldResult<SignatureField>
    {
        public SignatureFieldResult(SignatureField field)
            : base(field)
        {
        }

        /// <summary>
        /// The signature is stored as raw image bytes, not as a string value.
        /// </summary>
        public byte[] Image { get; internal set; }
    }

    public sealed class LookupFieldResult : BaseFieldResult<LookupField>
    {
        public LookupFieldResult(LookupField field)
            : base(field)
        {
        }

        public string Value { get; internal set; }
        public string[] Values { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    public sealed class CheckBoxFieldResult : CustomFieldResultBase
    {
        /// <summary>
        /// Accepts only a CustomField whose FieldType is CheckBoxes; for any other type, the base
        /// constructor throws ArgumentException.
        /// </summary>
        public CheckBoxFieldResult(CustomField field)
            : base(field)
        {
        }

        /// <inheritdoc />
        public override FieldTypes? Type { get; } = FieldTypes.CheckBoxes;

        public string[] Values { get; internal set; }
    }

    /// <summary>
    /// Base for custom-field results tied to the single FieldTypes value returned by the abstract
    /// Type, which the constructor checks against the field passed in.
    /// </summary>
    public abstract class CustomFieldResultBase : BaseFieldResult<CustomField>
    {
        /// <inheritdoc />
        public abstract FieldTypes? Type { get; }

        protected CustomFieldResultBase(CustomField field)
            : base(field)
        {
            // Reading the abstract Type from the base constructor works because C# runs a derived
            // class's property initializers before it calls this constructor, so DateFieldResult
            // already reports FieldTypes.Date at this point. An override returning null makes this
            // throw TypeInitializationException.
            var type = Type ?? throw new TypeInitializationException($"This type does not support {field.FieldType:G}", new NullReferenceException("Type has not been initialised."));

            // Example: passing a CustomField whose FieldType is DropDown to DateFieldResult fails
            // here, because DropDown != Date, with an ArgumentException that names the field
            // parameter.
            if(field.FieldType != type)
                throw new ArgumentException($"Custom field is not of the appropriate type.", nameof(field));
        }
    }

    public sealed class DateFieldResult : CustomFieldResultBase
    {
        public DateFieldResult(CustomField field)
            : base(field)
        {
        }

        /// <inheritdoc />
        public override FieldTypes? Type { get; } = FieldTypes.Date;

        public DateTime? Value { get; internal set; }
    }

    public sealed class DropDownFieldResult : CustomFieldResultBase
    {
        public DropDownFieldResult(CustomField field)
            : base(field)
        {
        }

        /// <inheritdoc />
        public override FieldTypes? Type { get; } = FieldTypes.DropDown;

        public string Value { get; internal set; }
    }

    public sealed class GridFieldResult : BaseFieldResult<GridField>
    {
        public GridFieldResult(GridField field)
            : base(field)
        {
        }

        /// <summary>
        /// Each row holds its own Columns array of IFieldResult, so a grid nests results of any
        /// field result type.
        /// </summary>
        public GridFieldRow[] Rows { get; internal set; }
    }

    public class GridFieldRow
    {
        /// <summary>
        /// Columns is typed as the general IFieldResult, so the cells of a row can be of different
        /// result types.
        /// </summary>
        public IFieldResult[] Columns { get; internal set; }
    }

    public sealed class MultiSelectFieldResult : CustomFieldResultBase
    {
        public MultiSelectFieldResult(CustomField field)
            : base(field)
        {
        }

        /// <inheritdoc />
        public override FieldTypes? Type { get; } = FieldTypes.MultiSelect;

        public string[] Values { get; internal set; }
    }

    public sealed class RadioFieldResult : CustomFieldResultBase
    {
        public RadioFieldResult(CustomField field)
            : base(field)
        {
        }

        /// <inheritdoc />
        public override FieldTypes? Type { get; } = FieldTypes.RadioButtons;
        public string Value { get; internal set; }
    }

    public sealed class TextAreaFieldResult : CustomFieldResultBase
    {
        public TextAreaFieldResult(CustomField field)
            : base(field)
        {
        }

        /// <inheritdoc />
        public override FieldTypes? Type { get; } = FieldTypes.TextArea;
        public string Value { get; internal set; }

    }

    public sealed class TextBoxFieldResult : CustomFieldResultBase
    {
        public TextBoxFieldResult(CustomField field)
            : base(field)
        {
        }

        /// <inheritdoc />
        public override FieldTypes? Type { get; } = FieldTypes.TextBox;

        public string Value { get; internal set; }
    }

    public abstract class BaseFieldResult<TField> : IFieldResult<TField> where TField : Field
    {
        protected BaseFieldResult(TField field)
        {
            // Only the field's name is kept; the field object is not stored. A null field makes
            // this line throw NullReferenceException.
            Id = field.FieldName;
        }

        /// <inheritdoc />
        public string Id { get; }
    }

    /// <summary>
    /// Unlike CustomFieldResultBase, this class checks nothing: it copies whatever FieldType the
    /// field has and offers both a single Value and a Values array.
    /// </summary>
    public class CustomFieldResult : BaseFieldResult<CustomField>
    {
        public CustomFieldResult(CustomField field)
            : base(field)
        {
            Type = field.FieldType;
        }

        public FieldTypes Type { get; }
        public string Value { get; internal set; }
        public string[] Values { get; internal set; }
    }

    public sealed class UploadFieldResult : BaseFieldResult<UploadField>
    {
        public UploadFieldResult(UploadField field)
            : base(field)
        {
        }

        /// <summary>
        /// Files holds a string per uploaded file; its contents are set only within this assembly.
        /// </summary>
        public string[] Files { get; internal set; }
    }
}
