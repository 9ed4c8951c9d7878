// Stand-in for the Silverlight SDK's XAML compile task, which no registry serves: it holds only the
// members XamlSilverlightGenerator sets and calls, loads no assemblies, and writes the .g source of
// each XAML with an x:Class through CodeDom, in the language the caller names.
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Build.Framework;

namespace Microsoft.Silverlight.Build.Tasks
{
    public class CompileXaml
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] Imports =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Documents", "System.Windows.Input",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Shapes",
        };

        public ITaskItem[] SilverlightApplications { get; set; }

        public ITaskItem[] SilverlightPages { get; set; }

        public ITaskItem[] ReferenceAssemblies { get; set; }

        public string AssemblyName { get; set; }

        public string Language { get; set; }

        public string LanguageSourceExtension { get; set; }

        public string OutputPath { get; set; }

        public string ProjectPath { get; set; }

        public IBuildEngine BuildEngine { get; set; }

        /// <summary>
        /// Never read, like ReferenceAssemblies: this stub loads no assemblies and resolves element
        /// types by name alone, whereas the SDK task resolves XAML types through the referenced
        /// assemblies.
        /// </summary>
        public bool SkipLoadingAssembliesInXamlCompiler { get; set; }

        /// <summary>
        /// Generates every item; a failed item is logged and passed over, and makes the result false.
        /// </summary>
        public bool Execute()
        {
            var succeeded = true;
            foreach (var item in SilverlightApplications)
            {
                succeeded &= Generate(item.ItemSpec, false);
            }
            foreach (var item in SilverlightPages)
            {
                succeeded &= Generate(item.ItemSpec, true);
            }
            return succeeded;
        }

        private bool Generate(string path, bool page)
        {
            try
            {
                var root = XDocument.Load(path).Root;
                var className = (string)root.Attribute(X + "Class");
                if (className == null)
                {
                    return true;
                }
                var provider = CodeDomProvider.CreateProvider(Language);
                var dot = className.LastIndexOf('.');
                var codeNamespace = new CodeNamespace(dot < 0 ? "" : className.Substring(0, dot));
                codeNamespace.Imports.AddRange(Imports.Select(i => new CodeNamespaceImport(i)).ToArray());
                var type = new CodeTypeDeclaration(className.Substring(dot + 1)) { IsPartial = true };
                // Only clr-namespace prefixes become qualified names in this stub, so a
                // presentation element such as UserControl stays a bare name left to the imports.
                type.BaseTypes.Add(TypeOf(root));
                type.Members.Add(new CodeMemberField(typeof(bool), "_contentLoaded"));
                codeNamespace.Types.Add(type);

                var self = new CodeThisReferenceExpression();
                var loaded = new CodeFieldReferenceExpression(self, "_contentLoaded");
                var uri = "/" + AssemblyName + ";component/" + Path.GetRelativePath(Directory.GetCurrentDirectory(), path).Replace('\\', '/');
                var initialize = new CodeMemberMethod { Name = "InitializeComponent", Attributes = MemberAttributes.Public | MemberAttributes.Final };
                initialize.Statements.Add(new CodeConditionStatement(loaded, new CodeMethodReturnStatement()));
                initialize.Statements.Add(new CodeAssignStatement(loaded, new CodePrimitiveExpression(true)));
                initialize.Statements.Add(new CodeMethodInvokeExpression(
                    new CodeTypeReferenceExpression("System.Windows.Application"), "LoadComponent", self,
                    new CodeObjectCreateExpression("System.Uri", new CodePrimitiveExpression(uri),
                        new CodeFieldReferenceExpression(new CodeTypeReferenceExpression("System.UriKind"), "Relative"))));
                foreach (var element in page ? root.DescendantsAndSelf() : Enumerable.Empty<XElement>())
                {
                    var name = (string)element.Attribute(X + "Name") ?? (string)element.Attribute("Name");
                    if (name != null)
                    {
                        var elementType = TypeOf(element);
                        type.Members.Add(new CodeMemberField(elementType, name) { Attributes = MemberAttributes.Assembly });
                        initialize.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(self, name),
                            new CodeCastExpression(elementType, new CodeMethodInvokeExpression(self, "FindName", new CodePrimitiveExpression(name)))));
                    }
                }
                type.Members.Add(initialize);

                var unit = new CodeCompileUnit();
                unit.Namespaces.Add(codeNamespace);
                Directory.CreateDirectory(OutputPath);
                using (var writer = new StreamWriter(Path.Combine(OutputPath, Path.GetFileNameWithoutExtension(path) + ".g" + LanguageSourceExtension)))
                {
                    provider.GenerateCodeFromCompileUnit(unit, writer, new CodeGeneratorOptions());
                }
                return true;
            }
            catch (Exception ex)
            {
                BuildEngine.LogErrorEvent(new BuildErrorEventArgs(null, null, path, 0, 0, 0, 0, path + ": " + ex.Message, null, nameof(CompileXaml)));
                return false;
            }
        }

        /// <summary>
        /// N.Name for an element in a clr-namespace:N XML namespace, else the local name, found
        /// through the imports.
        /// </summary>
        private static CodeTypeReference TypeOf(XElement element)
        {
            var xmlNamespace = element.Name.NamespaceName;
            if (!xmlNamespace.StartsWith("clr-namespace:"))
            {
                return new CodeTypeReference(element.Name.LocalName);
            }
            return new CodeTypeReference(xmlNamespace.Substring("clr-namespace:".Length).Split(';')[0] + "." + element.Name.LocalName);
        }
    }
}
