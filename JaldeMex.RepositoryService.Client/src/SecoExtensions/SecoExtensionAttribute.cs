using System;
using System.ComponentModel.Composition;

namespace JaldeMex.RepositoryService.Client.SecoExtensions
{
    /// <summary>
    /// Exports a class as the <see cref="ISecoExtension"/> for the folder named <see cref="ExtensionName"/>.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal sealed class SecoExtensionAttribute : ExportAttribute, ISecoExtensionData
    {
        /// <summary>
        /// Exports under the ISecoExtension contract, so MEF imports of that type receive every
        /// class carrying this attribute.
        /// </summary>
        public SecoExtensionAttribute()
            : base(typeof(ISecoExtension))
        {
        }

        /// <summary>
        /// Becomes export metadata under the key "ExtensionName". If it is left unset, the metadata
        /// value is null.
        /// </summary>
        public string ExtensionName { get; set; }
    }
}
