/*
 * Keeps message metadata in a string dictionary keyed by x-ads header names, with typed properties
 * that read and write those entries. Reading a missing key gives null, and writing null removes
 * the entry. The execution context is stored outside the dictionary and is left out of both binary
 * and JSON serialization. Only code in this assembly can set it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Net
{
    [Serializable]
    public class WebServiceMessageMetadata
    {
        [NonSerialized] private IExecutionContext _context;

        public WebServiceMessageMetadata()
        {
            Data = new Dictionary<string, string>();
        }

        public string ConsumerSource
        {
            get { return GetDataValue("x-ads-consumer-src"); }
            set { SetDataValue("x-ads-consumer-src", value); }
        }

        [JsonIgnore]
        public IExecutionContext Context
        {
            get { return _context; }
            internal set { _context = value; }
        }

        public string ContextIdentity
        {
            get { return GetDataValue("x-ads-ctx-identity"); }
            set { SetDataValue("x-ads-ctx-identity", value); }
        }

        public string ContextSession
        {
            get { return GetDataValue("x-ads-ctx-session"); }
            set { SetDataValue("x-ads-ctx-session", value); }
        }

        public string ContextTenant
        {
            get { return GetDataValue("x-ads-ctx-tenant"); }
            set { SetDataValue("x-ads-ctx-tenant", value); }
        }

        public string ContextUser
        {
            get { return GetDataValue("x-ads-ctx-user"); }
            set { SetDataValue("x-ads-ctx-user", value); }
        }

        public string CorrelationId
        {
            get { return GetDataValue("x-ads-correlation-id"); }
            set { SetDataValue("x-ads-correlation-id", value); }
        }

        public string RequestId
        {
            get { return GetDataValue("x-ads-request-id"); }
            set { SetDataValue("x-ads-request-id", value); }
        }

        /// <summary>
        /// The dictionary is public, so entries can also be added directly under any key. A
        /// property sees such an entry when the key matches its header name.
        /// </summary>
        public IDictionary<string, string> Data { get; private set; }

        private string GetDataValue(string key)
        {
            string value;

            if (Data.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }

        private void SetDataValue(string key, string value)
        {
            if (value == null)
            {
                // Removing a key that is not present is harmless, because Dictionary.Remove just
                // returns false.
                Data.Remove(key);
                return;
            }

            Data[key] = value;
        }
    }
}
