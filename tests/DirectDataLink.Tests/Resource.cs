using System.Resources;
using DirectDataLink.Entities;

namespace DirectDataLink.Tests
{
    /// <summary>
    /// Reads the library's embedded messages under the manifest name that ApplicationResource uses.
    /// </summary>
    internal static class Resource
    {
        /// <summary>
        /// Same manifest name and assembly as ApplicationResource, so expectations use the
        /// library's own texts.
        /// </summary>
        private static readonly ResourceManager Manager = new ResourceManager("DirectDataLink.Resources.ApplicationResource", typeof(Operation).Assembly);

        public static string Format(string name, params object[] args) => string.Format(Manager.GetString(name)!, args);
    }
}
