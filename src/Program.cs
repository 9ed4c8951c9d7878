/*
 * Parses the arguments into the options and exits with code 160 if parsing fails or throws;
 * otherwise it passes the file path to the XAML source generator and discards the list of
 * generated files it returns.
 */
using CommandLine;
using System;

[assembly: log4net.Config.XmlConfigurator]

namespace XamlSilverlightGenerator
{

    /// <summary>
    /// The main Program
    /// </summary>
    static class Program
    {

        static void Main(string[] args)
        {
            var options = new CommandLineOptions();
            try
            {
                if (!Parser.Default.ParseArguments(args, options))
                {
                    Environment.Exit(160);
                }
            }
            catch (ParserException)
            {
                Environment.Exit(160);

            }

            // Reached only when parsing succeeded, because both failure paths end the process
            // first.
            XamlSilverlightPreprocessor.GenerateXamlSource(options.filePath);
        }
    }
}
