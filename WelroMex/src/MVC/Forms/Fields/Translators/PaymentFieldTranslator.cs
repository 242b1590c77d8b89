/*
 * Converts the first posted payment value into a metadata tree stored on the result's Data. JSON
 * input is mapped recursively: arrays become collections, objects become object items with one
 * child per property, and scalars become single items. Text that fails to parse is kept whole as
 * one single item named after the field.
 */
using System;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using Newtonsoft.Json.Linq;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    internal class PaymentFieldTranslator : MvcFieldValueTranslator<PaymentField>
    {
        public PaymentFieldTranslator()
        {
        }

        protected override IFieldResult<PaymentField> Translate(string[] values, PaymentField field) =>
            new PaymentFieldResult(field)
            {
                Data = getPaymentFieldData(values.FirstOrDefault(), field)
            };

        IMetaDataItem getPaymentFieldData(string rawData, PaymentField field)
        {
            // A null first entry gives a result whose Data is null.
            if (rawData == null)
            {
                return null;
            }

            JToken jsonData;
            try
            {
                jsonData = JToken.Parse(rawData);
            }
            catch (Exception)
            {
                // Non-JSON text such as abc is not rejected; it becomes a single item holding that
                // text.
                return new SingleMetadataItem(field.FieldName, rawData);
            }

            return objToMetadata(jsonData, field.FieldName);
        }

        static IMetaDataItem objToMetadata(JToken json, string id = null)
        {
            switch (json)
            {
                case JArray array:
                    // Array elements are all named "value". So [1,2] gives a collection of two
                    // single items named "value", and the top-level collection takes the field
                    // name.
                    var values = array.Select(t => objToMetadata(t, "value")).ToArray();
                    return new CollectionMetadataItem(id ?? "array", values);

                case JObject obj:
                    var item = new ObjectMetadataItem(id ?? "object");
                    foreach (var currentItem in obj.Properties().Select(p => objToMetadata(p.Value, p.Name)))
                    {
                        item.Add(currentItem);
                    }

                    return item;

                case JValue val:
                    // Scalars are read as strings. Any other token kind falls through to the final
                    // return and yields null.
                    return new SingleMetadataItem(id ?? "value", val.Value<string>());
            }

            return null;
        }
    }
}
