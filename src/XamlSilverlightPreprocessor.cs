using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace XamlSilverlightGenerator
{
    using Microsoft.Build.Framework;
    using Microsoft.Silverlight.Build.Tasks;
    using Newtonsoft.Json;
    using System.IO;

    static class XamlSilverlightPreprocessor
    {

        /// <summary>
        /// Generate .g source files for the given XAML sources
        /// </summary>
        /// <param name="filepath">path to json file containing command data</param>
        /// <returns>The list of .g files generated from the source files</returns>
        internal static IEnumerable<string> GenerateXamlSource(string filepath)
        {
            XamlSilverlightCommndLineArgs data = new XamlSilverlightCommndLineArgs();
            var applications = new List<string>();
            var pages = new List<string>();


            try
            {
                // An empty or null JSON keeps the empty data; a missing list leaves the property
                // null, so ToList throws and the catch below leaves the remaining lists empty.
                data = JsonConvert.DeserializeObject<XamlSilverlightCommndLineArgs>(File.ReadAllText(filepath)) ?? data;
                applications = data.ApplicationXamlList as List<string> ?? data.ApplicationXamlList.ToList();
                pages = data.PageXamlList as List<string> ?? data.PageXamlList.ToList();
            }
            catch (Exception ex)
            {
                // Failures here are only logged; compilation still runs with whatever data and
                // lists were assigned before the exception.
                Log.WarnFormat("DOTNET.0138:An unexpected exception occured during the processing of XAML files. The exception message is: {0}", ex.Message);
            }

            // Null or empty entries are filtered out for the compiler and from the returned paths.
            var xamlSilverlight = new CompileXaml()
            {
                // List all of the application xaml item
                SilverlightApplications = applications
                                            .Where(e => !string.IsNullOrEmpty(e))
                                            .Select(e => new XamlItem(e))
                                            .Cast<ITaskItem>().ToArray(),

                // List all of the page xaml item
                SilverlightPages = pages
                                .Where(e => !string.IsNullOrEmpty(e))
                                .Select(e => new XamlItem(e))
                                .Cast<ITaskItem>().ToArray(),

                // Assign the outputpath to the XmlSilverlight compile task
                AssemblyName = data.AssemblyName,
                Language = data.Languge,
                LanguageSourceExtension = data.SourceExtension,
                OutputPath = data.OutputPath,
                ProjectPath = data.OutputPath,

                // Initialize an empty task element for references.
                ReferenceAssemblies = Enumerable.Empty<ITaskItem>().ToArray(),
                BuildEngine = new XamlEngine(),
                // Skip Loading Assemblies because references are empty
                SkipLoadingAssembliesInXamlCompiler = true
            };

            // Errors reported by the compiler go only to the debug log through XamlEngine, so a
            // failed run returns no paths without a warning.
            if (!xamlSilverlight.Execute())
            {
                return Enumerable.Empty<string>();
            }

            // Return path files with .g extention
            // applications and pages are the original filenames
            return applications.Concat(pages).Where(e => !string.IsNullOrEmpty(e))
                                .Select(e => Path.Combine(data.OutputPath, Path.GetFileNameWithoutExtension(e) + ".g" + data.SourceExtension));

        }

        internal static readonly log4net.ILog Log = log4net.LogManager.GetLogger("CAST.Analyzer.DotNet");

        /// <summary>
        /// Minimal task item carrying only a path; Identity is the only metadata answered, all
        /// other names yield an empty string and writes are ignored.
        /// </summary>
        private class XamlItem : ITaskItem
        {
            public XamlItem(string path)
            {
                ItemSpec = path;
            }

            public string ItemSpec { get; set; }

            public string GetMetadata(string metadataName)
            {
                if (metadataName == "Identity")
                {
                    return ItemSpec;
                }
                return "";
            }

            public void SetMetadata(string metadataName, string metadataValue)
            { }

            public void RemoveMetadata(string metadataName)
            { }

            public void CopyMetadataTo(ITaskItem destinationItem)
            { }

            public IDictionary CloneCustomMetadata()
            {
                return null;
            }

            public ICollection MetadataNames
            {
                get { return null; }
            }

            public int MetadataCount
            {
                get { return 0; }
            }
        }

        /// <summary>
        /// Build engine for running the task outside MSBuild; every event, errors included, is
        /// logged at debug level only, and nested project builds always report success.
        /// </summary>
        private class XamlEngine : IBuildEngine
        {
            public void LogErrorEvent(BuildErrorEventArgs e)
            {
                Log.Debug(e.Message);
            }

            public void LogWarningEvent(BuildWarningEventArgs e)
            {
                Log.Debug(e.Message);
            }

            public void LogMessageEvent(BuildMessageEventArgs e)
            {
                Log.Debug(e.Message);
            }

            public void LogCustomEvent(CustomBuildEventArgs e)
            {
                Log.Debug(e.Message);
            }

            public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs)
            {
                return true;
            }

            /// <summary>
            /// Always true, so the engine reports that the task should continue after errors.
            /// </summary>
            public bool ContinueOnError
            {
                get { return true; }
            }

            public int LineNumberOfTaskNode
            {
                get { return 0; }
            }

            public int ColumnNumberOfTaskNode
            {
                get { return 0; }
            }

            public string ProjectFileOfTaskNode
            {
                get { return @"c:\work\dummy.csproj"; }
            }
        }

    }
}
