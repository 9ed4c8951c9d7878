using System.Collections.Generic;

namespace XamlSilverlightGenerator
{
    /// <summary>
    /// Deserialized by Json.NET from the file given on the command line, so property names,
    /// including the spelling of Languge, must match the JSON keys. OutputPath is used both as the
    /// compiler's output and project path and as the directory of the returned .g files;
    /// SourceExtension must include its leading dot, since it is appended directly after ".g".
    /// </summary>
    public class XamlSilverlightCommndLineArgs
    {
        /// <summary>
        /// Gets or sets the language
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        public string Languge { get; set; }

        /// <summary>
        /// Gets or sets the source extension.
        /// </summary>
        /// <value>
        /// The source extension.
        /// </value>
        public string SourceExtension { get; set; }

        /// <summary>
        /// Gets or sets the output path.
        /// </summary>
        /// <value>
        /// The output path.
        /// </value>
        public string OutputPath { get; set; }

        /// <summary>
        /// Gets or sets the name of the assembly.
        /// </summary>
        /// <value>
        /// The name of the assembly.
        /// </value>
        public string AssemblyName { get; set; }

        /// <summary>
        /// Gets or sets the base path.
        /// </summary>
        /// <value>
        /// The base path.
        /// </value>
        public string BasePath { get; set; }

        /// <summary>
        /// Gets or sets the application xaml list.
        /// </summary>
        /// <value>
        /// The application xaml list.
        /// </value>
        public IEnumerable<string> ApplicationXamlList { get; set; }

        /// <summary>
        /// Gets or sets the page xaml list.
        /// </summary>
        /// <value>
        /// The page xaml list.
        /// </value>
        public IEnumerable<string> PageXamlList { get; set; }
    }

}
