/*
 * Finishes field mapping for image fields, which need repository access. FromModel walks settings
 * fields, finds for each image one the model image field whose Id equals its FieldName, and lets
 * the resolved visitor write into it; ToModel walks model fields the other way. Other field types
 * are left as mapped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Administration.Shared.Fields.Models;
using ImageField = WelroMex.API.Administration.Shared.Fields.Models.ImageField;

namespace WelroMex.API.Administration.Shared.Fields
{
	internal class VisitingFieldPostMapStrategy : IFieldPostMapStrategy
	{
		private readonly IComponentContext _context;
		
		public VisitingFieldPostMapStrategy(IComponentContext context)
		{
			_context = context;
		}

		public async Task FromModel(IEnumerable<Models.Field> modelFields, IEnumerable<PriraTor.WebApps.Administration.Fields.Field> pageFields)
		{
			foreach (var pageField in pageFields)
			{
				switch (pageField)
				{
					case PriraTor.WebApps.Administration.Fields.ImageField imageField:
						// With duplicate ids the first match wins; when nothing matches, the field
						// is skipped.
						var f = modelFields.OfType<ImageField>()
						                   .FirstOrDefault(m => m.Id == imageField.FieldName);
						
						if (f != null)
						{
							// The visitor is resolved from the container per field, and each call
							// is awaited, so fields are handled one at a time in order.
							await _context.Resolve<IFieldMapVisitor<ImageField, PriraTor.WebApps.Administration.Fields.ImageField>>()
							              .Visit(f, imageField);
						}
						break;
				}
			}
		}

		public async Task ToModel(IEnumerable<PriraTor.WebApps.Administration.Fields.Field> pageFields, IEnumerable<Models.Field> modelFields)
		{
			foreach (var f in modelFields)
			{
				switch (f)
				{
					case ImageField imageField:

						var pf = pageFields.OfType<PriraTor.WebApps.Administration.Fields.ImageField>()
							             .FirstOrDefault(p => p.FieldName == imageField.Id);

						if (pf != null)
						{
							await _context.Resolve<IFieldMapVisitor<ImageField, PriraTor.WebApps.Administration.Fields.ImageField>>()
								          .Visit(pf, imageField);
						}
						break;
				}
			}
		}
	}
}
