using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Autodesk.Revit.Config.Client
{
    /// <summary>
    /// Utility functions for ProxyRevit client.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Convert json string to a RevitConfiguration class.
        /// </summary>
        /// <param name="jsonData">The configuration in json format.</param>
        /// <returns>Revit configuration.</returns>
        public static RevitConfiguration ParseJsonDataAsConfigSettings(string jsonData)
        {
            // This code is used to convert json to C# class.
            // The following site is used to generate C# code by sample json.
            // json2csharp.com
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
#pragma warning disable CA1062 // 验证公共方法的参数
            // A null jsonData makes DeserializeObject throw. Missing [JsonRequired] members throw
            // JsonSerializationException. Callers catch both.
            return JsonConvert.DeserializeObject<RevitConfiguration>(jsonData, settings);
#pragma warning restore CA1062 // 验证公共方法的参数
        }

        /// <summary>
        /// Get the inner exception message.
        /// </summary>
        /// <param name="ex">Exception.</param>
        /// <returns>Exception message.</returns>
        public static string GetExceptionMessage(Exception ex)
        {
#pragma warning disable CA1508
            // Unfortunately we are still experiencing some situation where
            // ex turns out to be null, so we have to explicitly test here
            // even though there is a CA warning
            while (ex != null && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
#pragma warning restore CA1508

            // A null exception produces an empty string, so log lines that interpolate this never
            // show "null".
            return (ex == null) ? "" : ex.Message;
        }
    }
}
