using CommandLine;
using CommandLine.Text;

namespace XamlSilverlightGenerator
{
    /// <summary>
    /// Command line options of the generator, read by the command line option parser.
    /// </summary>
    internal class CommandLineOptions
    {
        /// <summary>
        /// Required, so the parser rejects a command line without it and Main exits before any JSON
        /// file is read.
        /// </summary>
        [Option('f', "filePath", Required = true, HelpText = "Specifies the filepath that contains command data path of all files.")]
        public string filePath { get; set; }
        [ParserState]
        public IParserState LastParserState { get; set; }

        /// <summary>
        /// Help text built from the option attributes, including the parsing errors recorded in
        /// LastParserState.
        /// </summary>
        [HelpOption]
        public string GetUsage()
        {
            return HelpText.AutoBuild(this, (HelpText current) => HelpText.DefaultParsingErrorsHandler(this, current), false);
        }


    }
}
