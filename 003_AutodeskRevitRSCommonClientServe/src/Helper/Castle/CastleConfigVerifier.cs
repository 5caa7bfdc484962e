/*
 * Checks a Castle Windsor XML configuration against the files under a root directory before a
 * container is built from it. The constructor runs Verify, which locates the config file, loads it
 * as XML and walks the elements recursively. Attributes named configfile, loggingApi, service and
 * type are checked by finding files, loading assemblies and resolving types. Loaded assemblies and
 * resolved types are cached in two dictionaries shared across the walk. Component types that lack
 * a parameterless constructor are set aside until the walk ends, when VerifyDelays checks them
 * against all the types that were seen.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Reflection;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.Castle
{
    /// <summary>
    /// This class verifies that a CastleWindsor config file
    /// has the facilities, components, assemblies, and behaviors available to be
    /// executed.
    /// This object is mutable, and not thread-safe.
    /// </summary>
    /// <example>
    /// CastleConfigVerifier verifier = new CastleConfigVerifier(@"C:\Program Files\RevitClientServer\2018", "ServiceLocatorWindsorConfigClient.xml");
    /// if (verifier.Errors.Count == 0)
    /// {
    ///   - configuration is fine, use it as you would normally. 
    ///   - if the config file will be changed, or another system might change it, then you need to dispose the container
    ///     and start a fresh one with the new config file.
    /// }
    /// </example>
    public class CastleConfigVerifier
    {
        /// <summary>
        /// Verification runs entirely inside the constructor, so an instance that is returned
        /// always has an empty Errors list; otherwise an InvalidOperationException carries the file
        /// name followed by one error per line.
        /// </summary>
        public CastleConfigVerifier(string directory, string configFile)
        {
            RootDirectory = new DirectoryInfo(directory);
            ConfigFile = configFile;
            Errors = new List<string>();
            Verify();
            if (Errors.Count > 0)
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.AppendLine(ConfigFile + " is not a valid Castle config file");
                stringBuilder.AppendLine();
                foreach (string error in Errors)
                    stringBuilder.AppendLine(error);

                throw new InvalidOperationException(stringBuilder.ToString());
            }
        }
        public List<string> Errors { get; private set; }
        DirectoryInfo RootDirectory { get; set; }
        string ConfigFile { get; set; }
        #region Verification Methods
        /// <summary>
        /// Stops at a missing directory or config file, since nothing later can be checked without
        /// them.
        /// </summary>
        void Verify()
        {
            if (!RootDirectory.Exists)
            { Errors.Add("Directory not found: " + RootDirectory.FullName); return; }

            var configFileInfo = Find(ConfigFile);
            if (configFileInfo == null)
            { Errors.Add("ConfigFile not found: " + ConfigFile); return; }

            // A null XmlResolver keeps loading from fetching external resources, such as a DTD the
            // file references.
            var doc = new XmlDocument { XmlResolver = null };
            try
            { doc.Load(configFileInfo.FullName); }
            catch (Exception)
            { Errors.Add("ConfigFile not loaded as Xml: " + ConfigFile); }

            // VerifyDelays must run after the full walk, because a constructor parameter may name
            // a type that is configured later in the file.
            Verify(doc.DocumentElement);
            VerifyDelays();
        }


        /// <summary>
        /// Recurses depth first; child nodes that are not elements, such as text or comments,
        /// become null through the as cast and return at once.
        /// </summary>
        void Verify(XmlElement element)
        {
            if (element == null)
                return;

            foreach (XmlAttribute attribute in element.Attributes)
                Verify(attribute);

            foreach (XmlNode node in element.ChildNodes)
                Verify(node as XmlElement);
        }

        void Verify(XmlAttribute attribute)
        {
            try
            {
                // Names are matched case-sensitively and other attributes are ignored; each
                // failure is caught below and recorded against this attribute, so one bad entry
                // doesn't stop the walk.
                switch (attribute.Name)
                {
                    case "configfile":
                        // A configfile value must name a file that appears exactly once under the
                        // root directory.
                        var file = Find(attribute.Value.Trim());
                        if (file == null)
                            throw new Exception("File not found: " + attribute.Value.Trim());
                        break;

                    case "loggingApi":
                        GetAssembly(attribute.Value.Trim());
                        break;

                    case "service":
                    case "type":
                        VerifyTypeAndAssembly(attribute);
                        break;
                }
            }
            catch (Exception ex)
            {
                AppendError(attribute, ex.Message);
            }
        }
        // Windsor resolves parameters in order, regardless of their name order in the constructor. 
        // So we need to keep a list of the failures and revisit them when we are done.
        private readonly Dictionary<XmlAttribute, Type> Delayed = new Dictionary<XmlAttribute, Type>();

        /// <summary>
        /// A delayed type passes if any public constructor has all its parameter types among the
        /// types resolved from the config. Example: Foo(IBar bar) passes when some service or type
        /// attribute resolved IBar, while Foo(string name) fails unless string itself was resolved
        /// from an attribute.
        /// </summary>
        void VerifyDelays()
        {
            var remove = new List<XmlAttribute>();
            foreach (var kvp in Delayed)
            {
                foreach (var constructor in kvp.Value.GetConstructors())
                {
                    bool resolvable = true;
                    foreach (var parameter in constructor.GetParameters())
                    {
                        if (!Types.ContainsValue(parameter.ParameterType))
                        { resolvable = false; break; }
                    }
                    if (resolvable)
                        remove.Add(kvp.Key);
                }
            }

            // Removal waits until after the loop because a dictionary can't be changed while it is
            // enumerated; a key listed twice is simply not found the second time.
            foreach (var entry in remove)
                Delayed.Remove(entry);

            foreach (var kvp in Delayed)
            {
                AppendError(kvp.Key, "Type does not have parameterless constructor, or constructor where all parameters have been configured.");
            }
        }

        /// <summary>
        /// Returns null both when no file matches and when several do, so a name present in two
        /// subdirectories counts as not found; GetFiles treats filename as a search pattern.
        /// </summary>
        FileInfo Find(string filename)
        {
            var files = RootDirectory.GetFiles(filename, SearchOption.AllDirectories);
            if (files != null && files.Length == 1)
                return files[0];

            return null;
        }
        static Type[] EmptyArgs = new Type[0];

        void VerifyTypeAndAssembly(XmlAttribute attribute)
        {
            string value = attribute.Value.Trim();
            if (string.IsNullOrWhiteSpace(value))
                return; // It's empty

            // Expects the form "Type, Assembly", and anything after a second comma, such as
            // Version or Culture, is ignored; a value with no comma makes parts[1] throw, which
            // Verify(attribute) records as the error.
            string[] parts = value.Split(',');
            string typeName = parts[0].Trim();
            string assemblyName = parts[1].Trim();
            var assembly = GetAssembly(assemblyName);
            var type = GetType(attribute, assembly, typeName);
            // A component type without a parameterless constructor is checked once every type is
            // known, in VerifyDelays.
            if (attribute.Name == "type" && type.GetConstructor(EmptyArgs) == null)
                Delayed[attribute] = type;
        }

        /// <summary>
        /// Failures are cached as null, so a second attribute that names the same missing assembly
        /// fails at once with "Assembly not found" instead of searching the disk again.
        /// </summary>
        Assembly GetAssembly(string assemblyName)
        {
            Assembly assembly;
            if (!Assemblies.TryGetValue(assemblyName, out assembly))
            {
                // The file name is the assembly name with .dll appended, so Example.Core is looked
                // for as Example.Core.dll anywhere under the root.
                var file = Find(assemblyName + ".dll");
                if (file == null)
                {
                    Assemblies[assemblyName] = null;
                    throw new Exception("Assembly file not found: " + assemblyName);
                }
                try
                {
                    assembly = Assembly.LoadFile(file.FullName);
                }
                catch (Exception ex)
                {
                    Assemblies[assemblyName] = null;
                    throw new Exception("Assembly not loaded: " + file.FullName, ex);
                }
                Assemblies[assemblyName] = assembly;
            }
            if (assembly == null)
                throw new Exception("Assembly not found: " + assemblyName);

            return assembly;
        }

        /// <summary>
        /// Types is keyed by type name only, so once a name is resolved, later attributes with the
        /// same name reuse that type whatever assembly they name; VerifyDelays also reads this
        /// cache.
        /// </summary>
        Type GetType(XmlAttribute attribute, Assembly assembly, string typeName)
        {
            Type type;
            if (!Types.TryGetValue(typeName, out type))
            {
                type = assembly.GetType(typeName);
                if (type == null)
                    throw new Exception("Type not found: " + typeName);

                Types[typeName] = type;
            }

            if (type == null)
                throw new Exception("Type not found: " + typeName);

            return type;
        }

        /// <summary>
        /// Echoes the offending XML: a component element with id "a" and type "X, Y" gives
        /// &lt;component id="a" type="X, Y"&gt; followed by the message; without an id, a single
        /// space separates the element name from the attribute name.
        /// </summary>
        void AppendError(XmlAttribute attribute, string message)
        {
            const string Empty = " ";

            var element = attribute.OwnerElement;
            string id = element.GetAttribute("id");
            id = string.IsNullOrWhiteSpace(id) ? Empty : " id=\"" + id + "\" ";

            var error =
                "<" + element.Name + id + attribute.Name + "=\"" + attribute.Value + "\"> "
                + message;

            Errors.Add(error);
        }
        #endregion

        #region Private Members
        readonly Dictionary<string, Assembly> Assemblies
            = new Dictionary<string, Assembly>();
        readonly Dictionary<string, Type> Types
            = new Dictionary<string, Type>();
        #endregion
    }
}
