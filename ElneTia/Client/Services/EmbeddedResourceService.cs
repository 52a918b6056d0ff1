/*
 * Opens a manifest resource from the entry assembly, finding it by a case-insensitive suffix of
 * its full name. It logs when no name or several names match, and returns null instead of a stream
 * when nothing matches.
 */
using System;
using System.IO;
using System.Linq;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    public class EmbeddedResourceService : IEmbeddedResourceService
    {
        private readonly IAssemblyLocator _assemblyLocator;
        private readonly FileLogWriter _logger;

        public EmbeddedResourceService(IAssemblyLocator assemblyLocator, IFileLogger fileLogger)
        {
            _assemblyLocator = assemblyLocator ??
                                          throw new ArgumentNullException(nameof(assemblyLocator));
            _logger = new FileLogWriter(fileLogger ?? throw new ArgumentNullException(nameof(fileLogger)), GetType());
        }

        public Stream GetManifestResourceStream(string resourceName)
        {
            // Whitespace-only names are rejected as well as null, and both raise
            // ArgumentNullException.
            if (String.IsNullOrWhiteSpace(resourceName)) { throw new ArgumentNullException(nameof(resourceName));}

            var mainAssembly = _assemblyLocator.GetEntryAssembly();

            // Manifest names are usually namespace-qualified, so a suffix match lets callers pass
            // a short name: "logo.png" matches "App.Images.Logo.PNG".
            var resourceNames = mainAssembly.GetManifestResourceNames()
                .Where(x => x.EndsWith(resourceName, StringComparison.CurrentCultureIgnoreCase)).ToArray();

            if (!resourceNames.Any())
            {
                _logger.WriteLine($"Resource ending with {resourceName} not found.");

                // A missing resource is reported by a null return rather than an exception, so
                // callers must check the result.
                return null;
            }

            if (resourceNames.Length > 1)
            {
                _logger.WriteLine($"Multiple resources ending with {resourceName} found: {Environment.NewLine}{String.Join(Environment.NewLine, resourceNames)}");
            }

            // Single requires exactly one match; with several matches it throws
            // InvalidOperationException, after the line above has logged every candidate.
            return mainAssembly.GetManifestResourceStream(resourceNames.Single());
        }
    }
}
