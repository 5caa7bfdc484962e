namespace ZenveVia.Common.Tools
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Serilog;

    /// <summary>
    /// Derives the product name from the entry assembly's file name and caches it on first use.
    /// </summary>
    public class ProductNameProvider
    {
        private string name;

        private string mainName;

        /// <summary>
        /// Swappable only from within the assembly, through its internal setter.
        /// </summary>
        public static ProductNameProvider Instanse { get; internal set; } = new ProductNameProvider();
        
        /// <summary>
        /// Lazily cached; the cache is not synchronized, so concurrent first reads may each compute
        /// it.
        /// </summary>
        public string Name => this.name ?? (this.name = GetName());

        public string MainName => this.mainName ?? (this.mainName = GetMainName());

        public bool IsKabuto => this.MainName == "Kabuto";

        public bool IsBrinefen => this.MainName == "Brinefen";

        private string GetName()
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null)
            {
                throw new InvalidOperationException("Couldn't determine entry point assembly");
            }

            var location = entryAssembly.Location;
            var fileName = Path.GetFileName(location);
            // Takes the text before the first dot, e.g. "Foo.Agent.exe" gives "Foo".
            var name = fileName.Split('.').FirstOrDefault();
            Log.Debug($"ProductName: {name}, filename: {fileName}, location: {location}");
            return name;
        }

        private string GetMainName()
        {
            var postfix = "Live";

            if (!this.Name.EndsWith(postfix))
            {
                return this.Name;
            }

            // Strips a trailing "Live", e.g. "FooLive" gives "Foo"; other names pass through
            // unchanged.
            return this.Name.Substring(0, this.Name.Length - postfix.Length);
        }

        internal ProductNameProvider()
        {
        }

        internal ProductNameProvider(string name)
        {
            this.name = name;
        }
    }
}
