/*
 * These tests drive XamlSilverlightGenerator in two ways: Run starts the built program under
 * dotnet as its own process, and two tests call XamlSilverlightPreprocessor.GenerateXamlSource
 * directly. Each test writes a JSON command file and any XAML into a fresh temp folder. Run makes
 * that folder the working directory, so relative entries such as "obj" or "App.xaml" resolve
 * inside it. The process tests check the exit code, the captured output and error text, and the
 * generated .g.cs files.
 */
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace XamlSilverlightGenerator.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The default XAML presentation namespace plus the x prefix, which the XAML compile reads
        /// x:Class and x:Name from.
        /// </summary>
        private const string Namespaces = "xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"";

        [Fact]
        public void MissingFilePathExitsWith160AndPrintsUsage()
        {
            // No arguments are given, so the required -f is missing; both the error line and the
            // usage text arrive on standard error.
            var (exitCode, _, error) = Run(AppContext.BaseDirectory);

            Assert.Equal(160, exitCode);
            Assert.Contains("-f/--filePath required option is missing.", error);
            Assert.Contains("-f, --filePath\tRequired. ", error);
        }

        [Fact]
        public void GeneratesSourceForApplicationAndPage()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "App.xaml"), "<Application " + Namespaces + " x:Class=\"Demo.App\" />");
            // The my prefix maps to clr-namespace:Demo.Controls, so the field for Volume is
            // expected as Demo.Controls.Dial, while Grid in the default namespace stays
            // unqualified; the ";assembly=Demo" part is dropped.
            File.WriteAllText(Path.Combine(folder, "MainPage.xaml"), "<UserControl " + Namespaces + " xmlns:my=\"clr-namespace:Demo.Controls;assembly=Demo\" x:Class=\"Demo.MainPage\">"
                + "<Grid x:Name=\"LayoutRoot\"><my:Dial x:Name=\"Volume\" /></Grid></UserControl>");
            File.WriteAllText(Path.Combine(folder, "command.json"), "{\"Languge\": \"C#\", \"SourceExtension\": \".cs\", \"OutputPath\": \"obj\", \"AssemblyName\": \"Demo\","
                + " \"ApplicationXamlList\": [\"App.xaml\"], \"PageXamlList\": [\"MainPage.xaml\"]}");

            Assert.Equal(0, Run(folder, "-f", "command.json").ExitCode);

            Assert.True(File.Exists(Path.Combine(folder, "obj", "App.g.cs")));
            var page = File.ReadAllText(Path.Combine(folder, "obj", "MainPage.g.cs"));
            Assert.Contains("public partial class MainPage : UserControl", page);
            Assert.Contains("internal Grid LayoutRoot;", page);
            Assert.Contains("internal Demo.Controls.Dial Volume;", page);
            // The load URI joins AssemblyName "Demo" with the page path relative to the working
            // folder: "/Demo;component/MainPage.xaml".
            Assert.Contains("\"/Demo;component/MainPage.xaml\"", page);
        }

        [Fact]
        public void MissingPageGivesNoPathsAndNoFile()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var output = Path.Combine(folder, "obj");
            // JsonConvert.ToString quotes and escapes the absolute paths, so backslashes in
            // Windows paths stay valid inside the JSON text.
            File.WriteAllText(Path.Combine(folder, "command.json"), "{\"Languge\": \"C#\", \"SourceExtension\": \".cs\", \"OutputPath\": " + JsonConvert.ToString(output)
                + ", \"AssemblyName\": \"Demo\", \"ApplicationXamlList\": [], \"PageXamlList\": [" + JsonConvert.ToString(Path.Combine(folder, "Missing.xaml")) + "]}");

            // The page file never exists, so no generated path is returned and the output folder
            // is not created.
            Assert.Empty(XamlSilverlightPreprocessor.GenerateXamlSource(Path.Combine(folder, "command.json")));
            Assert.False(Directory.Exists(output));
        }

        [Fact]
        public void EmptyEntryGivesNoPath()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "command.json");
            // A single empty application entry and no pages must also give no paths.
            File.WriteAllText(file, "{\"OutputPath\": \"obj\", \"ApplicationXamlList\": [\"\"], \"PageXamlList\": []}");

            Assert.Empty(XamlSilverlightPreprocessor.GenerateXamlSource(file));
        }

        [Fact]
        public void CommandFileThatIsNotJsonIsLoggedAsWarning()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "command.json"), "not json");

            var (_, output, _) = Run(folder, "-f", "command.json");

            // A command file that is not JSON is reported in standard output as a warning rather
            // than on the error stream.
            Assert.Contains("WARN DOTNET.0138", output);
            Assert.Contains("Unexpected character encountered while parsing value: n.", output);

            File.WriteAllText(Path.Combine(folder, "command.json"), "null");
            // The JSON literal null must still end with exit code 0.
            Assert.Equal(0, Run(folder, "-f", "command.json").ExitCode);
        }

        /// <summary>
        /// Runs the built program as its own process in the given folder.
        /// </summary>
        private static (int ExitCode, string Output, string Error) Run(string folder, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "XamlSilverlightGenerator.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(start))
            {
                // Standard output is drained asynchronously while standard error is read to its
                // end, so the child cannot block on a full pipe; output.Result is read only after
                // the process has exited.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output.Result, error);
            }
        }
    }
}
