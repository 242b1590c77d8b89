/*
 * Base for custom field results bound to a single field type. Each subclass fixes Type as a
 * constant, and the constructor rejects fields whose FieldType differs.
 */
using PriraTor.WebApps.Administration.Fields;
using System;

namespace WelroMex.Shared.Fields.Results
{
	public abstract class CustomFieldResultBase : BaseFieldResult<CustomField>
	{
		protected CustomFieldResultBase(CustomField field) : base(field)
		{
			// The subclasses return a constant, so Type can be read here before their constructors
			// run.
			if (Type == null)
			{
				throw new TypeInitializationException(
					$"This type does not support {field.FieldType:G}",
					new NullReferenceException("Type has not been initialised."));
			}

			// For example, building a DropDownFieldResult from a TextBox field throws
			// ArgumentException.
			if (field.FieldType != Type)
			{
				throw new ArgumentException("Custom field is not of the appropriate type.", nameof(field));
			}
		}

		public abstract FieldTypes? Type { get; }
	}
}
