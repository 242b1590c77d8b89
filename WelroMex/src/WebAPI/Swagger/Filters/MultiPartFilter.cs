/*
 * Rewrites the Swagger description of actions marked with MultipartRequest as multipart/form-data
 * uploads. The filter drops the generated parameters and adds one form parameter per listed type:
 * a file parameter for File and an object parameter with a registered schema for any other type.
 */
using System;
using System.Linq;
using System.Web.Http.Description;
using Swashbuckle.Swagger;


namespace WelroMex.WebAPI.Swagger.Filters
{
    public class MultiPartFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            // Looks for the attribute on both the controller and the action; operations without it
            // are left unchanged.
            var swaggerForm = apiDescription.GetControllerAndActionAttributes<MultipartRequest>().FirstOrDefault();

            if (swaggerForm == null)
            {
                return;
            }

            // Clearing first ensures only the form parameters added below describe the request
            // body.
            operation.parameters.Clear();
            operation.consumes.Clear();
            operation.consumes.Add("multipart/form-data");

            foreach (var type in swaggerForm.Types)
            {
                // File becomes a required form upload named "file".
                if (type != null && type == typeof(File))
                {
                    operation.parameters.Add(new Parameter
                    {
                        description = "",
                        name = "file",
                        @in = "formData",
                        required = true,
                        type = "file"
                    });
                }
                else
                {
                    // Any other type is registered in the schema registry and referenced as a
                    // required form parameter named "param".
                    operation.parameters.Add(new Parameter
                    {
                        description = string.Empty,
                        @in = "formData",
                        required = true,
                        type = "object",
                        schema = schemaRegistry.GetOrRegister(type),
                        name = "param"
                    });
                }
            }
        }
    }

    /// <summary>
    /// Lists the types that MultiPartFilter turns into form parameters, in order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MultipartRequest : Attribute
    {
        public Type[] Types { get; }

        public MultipartRequest(params Type[] types)
        {
            Types = types;
        }
    }
}
