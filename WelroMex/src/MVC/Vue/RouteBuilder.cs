/*
 * Fluent builder for a Route: take a builder from Instance, set a name and parameters, then call
 * Build.
 */
using System.Collections.Generic;

namespace WelroMex.MVC.Vue {
    internal class RouteBuilder {
        private string _name;
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        private RouteBuilder() {
        }

        /// <summary>
        /// Each access creates a new builder, so separate chains never share a name or parameters.
        /// </summary>
        public static RouteBuilder Instance => new RouteBuilder();

        public RouteBuilder Named(string name) {
            this._name = name;
            return this;
        }

        public Route Build() {
            return new Route {
                Name = this._name,
                Params = this._parameters
            };
        }

        /// <summary>
        /// Setting a key a second time overwrites its earlier value.
        /// </summary>
        public RouteBuilder WithParameter(string key, string value) {
            this._parameters[key] = value;
            return this;
        }
    }
}
