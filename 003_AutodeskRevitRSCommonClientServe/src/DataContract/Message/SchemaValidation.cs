using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.ApplicationServices;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.ExceptionHandling;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
    /// <summary>
    /// Provides methods to check if incoming message is in document format.
    /// </summary>
    class SchemaValidation
    {
        /// <summary>
        /// This field stays null until the first successful parse. It caches the parsed schema for
        /// later calls.
        /// </summary>
        private JSchema _WriteDataRequestMessageSchema;
        private IExecutionContext _context;
        private ILog Log;

        /// <summary>
        /// Default constructor.
        /// </summary>
        internal SchemaValidation()
        {
            // A child context gives this validator its own logger, scoped under the ambient
            // context.
            _context = Context.CreateChildContext();
            Log = _context.GetLogger();
        }

        /// <summary>
        /// Parse JSON Schema read from an embedded resource.
        /// </summary>
        /// <param name="name">Name of the embedded schema resource.</param>
        /// <returns>Parsed schema.</returns>
        internal JSchema ParseSchema(String name)
        {
            // This returns null when the resource is missing. JSchema.Parse then throws, and the
            // catch below turns that into a logged null result.
            string schemaText = GetJsonSchemaResourceText(name);
            JSchema res = null;
            try
            {
                res = JSchema.Parse(schemaText);
            }
            catch (Exception ex)
            {
                LogItem item = _context.GetLogItem();
                item.Error(ex);
                Log.Error(item);
                // Callers get null instead of an exception. ValidateWriteDataRequestMessageStream
                // treats a null schema as invalid input.
                return null;
            }
            return res;
        }

        /// <summary>
        /// Gets the schema of the write data request message, parsing it on first use.
        /// </summary>
        /// <returns>Parsed schema.</returns>
        internal JSchema GetWriteDataRequestMessageSchema()
        {
            // A failed parse leaves the field null, so every later call will try to parse again.
            if (_WriteDataRequestMessageSchema != null)
            {
                return _WriteDataRequestMessageSchema;
            }
            // The resource name is the assembly default namespace plus the file name. Renaming the
            // embedded file or the namespace breaks this lookup.
            _WriteDataRequestMessageSchema = ParseSchema("Autodesk.C4R.Model.Common.WriteDataRequestMessage_Schema.json");
            return _WriteDataRequestMessageSchema;
        }

        /// <summary>
        /// Validate an incoming stream against a given schema
        /// </summary>
        /// <param name="stream">Stream holding the JSON message.</param>
        /// <param name="schema">Schema to validate against.</param>
        /// <returns>True if the message is valid.</returns>
        internal Boolean ValidateWriteDataRequestMessageStream(Stream stream, JSchema schema)
        {
            // The stream must be seekable, or this throws. Rewinding lets a stream that was
            // already read be checked from the start.
            stream.Seek(0, SeekOrigin.Begin);

            // A missing or unparsable schema rejects every message instead of letting it through.
            if (schema == null)
            {
                LogItem item = _context.GetLogItem();
                item.Error("Null Schema");
                Log.Error(item);
                return false;
            }
            // ParseJson rewinds again and reads to the end. The stream is left at its end
            // afterwards.
            JObject json = ParseJson(stream);
            if (json == null)
            {
                LogItem item = _context.GetLogItem();
                item.Error("Cannot parse JSON.");
                Log.Error(item);
                return false;
            }

            // Schema violations are not logged; only the boolean comes back.
            return json.IsValid(schema);
        }

        private string GetJsonSchemaResourceText(string name)
        {
            // The executing assembly is this one, so the schema has to be embedded in this
            // project.
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            Stream myStream = myAssembly.GetManifestResourceStream(name);
            if (myStream == null)
            {
                LogItem item = _context.GetLogItem();
                item.Error("Schema resource stream not found");
                Log.Error(item);
                return null;
            }
            // Disposing the reader disposes the resource stream too.
            using (StreamReader myStreamReader = new StreamReader(myStream, System.Text.Encoding.UTF8))
               return myStreamReader.ReadToEnd();
        }

        private JObject ParseJson(Stream stream)
        {
            JObject res;
            try
            {
                // The StreamReader is not disposed, so the caller's stream stays open for later
                // use.
                stream.Seek(0, SeekOrigin.Begin);
                // Read the JSON to end and parse them to JObject
                StreamReader reader = new StreamReader(stream);
                string json = reader.ReadToEnd();
                // Only a top-level JSON object is accepted. An array or a bare value throws and
                // yields null.
                res = JObject.Parse(json);
            }
            catch (Exception ex)
            {
                LogItem item = _context.GetLogItem();
                item.Error(ex);
                Log.Error(item);
                // Malformed JSON is logged and reported as null rather than rethrown.
                return null;
            }
            return res;
        }

    }
}
