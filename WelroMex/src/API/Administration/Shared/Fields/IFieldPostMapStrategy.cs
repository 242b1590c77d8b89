/*
 * Declares asynchronous passes over whole collections of API field models and platform page
 * fields, with one method for each mapping direction.
 */
using WelroMex.API.Administration.Shared.Fields.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelroMex.API.Administration.Shared.Fields
{
    internal interface IFieldPostMapStrategy
    {
        /// <summary>
        /// In each method the source collection comes first and the target second. The returned
        /// Task carries no result value.
        /// </summary>
        Task  FromModel(IEnumerable<Field> modelFields, IEnumerable<global::PriraTor.WebApps.Administration.Fields.Field> pageFields);
        Task  ToModel(IEnumerable<global::PriraTor.WebApps.Administration.Fields.Field> pageFields, IEnumerable<Field> modelFields);
    }
}
