/*
 * Holds installer parameters as string key/value pairs and renders them as one string, each pair
 * written as a leading space followed by key=value.
 */
using JaldeMex.Installer.Utilities;
using System;
using System.Collections.Generic;

namespace JaldeMex.Installer.Engine.Component
{
    [Serializable]
    public class InstallParameters : Dictionary<string, string>
    {
        public override string ToString()
        {
            var parameters = "";

            foreach (var key in Keys)
            {
                parameters += " " + key + "=" + this[key];
            }

            return parameters;
        }
    }
}
