// Stand-in for the Unity 4 configuration library (Microsoft.Practices.Unity.Configuration), which is
// not served: a section holding the <register type mapTo name/> elements of its <container>
// elements, and LoadConfiguration, which registers each of them in a container.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Practices.Unity.Configuration
{
    public class UnityConfigurationSection : ConfigurationSection
    {
        internal List<(string Type, string MapTo, string Name)> Registrations { get; } = new List<(string, string, string)>();

        protected override void DeserializeSection(XmlReader reader)
        {
            var section = XElement.Load(reader);
            foreach (var register in section.Elements("container").Elements("register"))
            {
                Registrations.Add(((string)register.Attribute("type"), (string)register.Attribute("mapTo"), (string)register.Attribute("name")));
            }
        }
    }

    public static class UnityContainerConfigurationExtensions
    {
        /// <summary>
        /// Registers each type of the section, mapped to its mapTo type when it names one. Type
        /// names are assembly-qualified; an unknown one throws.
        /// </summary>
        public static IUnityContainer LoadConfiguration(this IUnityContainer container, UnityConfigurationSection section)
        {
            foreach (var (type, mapTo, name) in section.Registrations)
            {
                var from = Type.GetType(type, true);
                var to = string.IsNullOrEmpty(mapTo) ? from : Type.GetType(mapTo, true);
                container.RegisterType(from, to, name, null);
            }
            return container;
        }
    }
}
