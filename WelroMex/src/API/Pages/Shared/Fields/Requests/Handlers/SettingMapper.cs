/*
 * Resolves filter expressions in saved integration settings into a dictionary and copies plain
 * values unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Fields.Integration;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Runtime;

namespace WelroMex.API.Pages.Shared.Fields.Requests.Handlers {
	public class SettingMapper {
		/// <summary>
		/// The filter helper is created only when the first setting containing filters appears. A
		/// duplicate key makes Dictionary.Add throw.
		/// </summary>
		public static async Task<IDictionary<string, string>> Map(IEnumerable<SavedSetting> settings, IFilterContext filter) {
			var mapped = new Dictionary<string, string>();
			FilterHelper helper = null;

			foreach (var setting in settings) {
				if (FilterHelper.ContainsFilters(setting.Value)) {
					helper = helper ?? new FilterHelper(filter);
					mapped.Add(setting.Key, await helper.Process(setting.Value));
				} else {
					mapped.Add(setting.Key, setting.Value);
				}
			}

			return mapped;
		}
	}
}
