// Replacement for the maker's tools library (BGC.Scripting): reads the C-like scripts and hands them to Roslyn scripting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Scripting;

namespace BGC.Scripting
{
    /// <summary>A named, typed value: a function argument or a variable of the runtime context.</summary>
    public class VariableData
    {
        public readonly string key;
        public readonly Type valueType;

        public VariableData(string key, Type valueType)
        {
            this.key = key;
            this.valueType = valueType;
        }

        public override string ToString() => $"{ScriptParser.TypeName(valueType)} {key}";
    }

    /// <summary>A function a script must define.</summary>
    public class FunctionSignature
    {
        public readonly string identifier;
        public readonly Type returnType;
        public readonly VariableData[] arguments;

        public FunctionSignature(string identifier, Type returnType, params VariableData[] arguments)
        {
            this.identifier = identifier;
            this.returnType = returnType;
            this.arguments = arguments;
        }

        public override string ToString() =>
            $"{ScriptParser.TypeName(returnType)} {identifier}({string.Join(", ", arguments.Select(a => a.ToString()))})";
    }

    /// <summary>A script that cannot be read or lacks what its user requires.</summary>
    public class ScriptParsingException : Exception
    {
        public ScriptParsingException(string message) : base(message) { }
    }

    /// <summary>
    /// Scripts are C-like: functions as in C#, plus two top-level declarations that reach the
    /// GlobalRuntimeContext: "global TYPE name [= value];" declares a shared variable (set to the
    /// value when the context lacks it) and "extern TYPE name;" uses one that an earlier stage declared.
    /// Other top-level variables belong to the prepared script alone.
    /// </summary>
    public static class ScriptParser
    {
        private static readonly Dictionary<string, Type> keywordTypes = new Dictionary<string, Type>
        {
            ["void"] = typeof(void), ["bool"] = typeof(bool), ["int"] = typeof(int), ["long"] = typeof(long),
            ["float"] = typeof(float), ["double"] = typeof(double), ["string"] = typeof(string), ["object"] = typeof(object)
        };

        private static readonly Regex contextDeclaration = new Regex(
            @"^([ \t]*)(global|extern)[ \t]+(\w+)[ \t]+(\w+)[ \t]*(?:=([^;]*))?;", RegexOptions.Multiline);

        private static readonly ScriptOptions options = ScriptOptions.Default
            .AddReferences(typeof(ScriptGlobals).Assembly, typeof(Enumerable).Assembly, typeof(List<>).Assembly)
            .AddImports("System", "System.Linq", "System.Collections.Generic");

        public static Script LexAndParseScript(string script, params FunctionSignature[] requiredFunctions)
        {
            var declarations = new List<VariableData>();
            var dependencies = new List<VariableData>();
            string code = contextDeclaration.Replace(script ?? "", match =>
                TranslateDeclaration(match, match.Groups[2].Value == "global" ? declarations : dependencies));

            var methods = CSharpSyntaxTree.ParseText(code, CSharpParseOptions.Default.WithKind(SourceCodeKind.Script))
                .GetCompilationUnitRoot().Members.OfType<MethodDeclarationSyntax>().ToList();

            foreach (FunctionSignature signature in requiredFunctions)
            {
                if (!methods.Any(m => m.Identifier.Text == signature.identifier && m.ParameterList.Parameters.Count == signature.arguments.Length))
                {
                    throw new ScriptParsingException($"Script is missing required function: {signature}");
                }
            }

            // The script's value is a table of its functions, each taking its arguments as an array.
            var table = new StringBuilder("\nnew System.Collections.Generic.Dictionary<string, System.Func<object[], object>> {\n");
            foreach (MethodDeclarationSyntax method in methods.GroupBy(m => m.Identifier.Text).Select(g => g.First()))
            {
                string call = $"{method.Identifier.Text}({string.Join(", ", method.ParameterList.Parameters.Select((p, i) => $"__Arg<{p.Type}>(__a, {i})"))})";
                bool isVoid = method.ReturnType is PredefinedTypeSyntax p && p.Keyword.IsKind(SyntaxKind.VoidKeyword);
                table.Append($"[\"{method.Identifier.Text}\"] = __a => {(isVoid ? $"{{ {call}; return null; }}" : $"(object){call}")},\n");
            }
            table.Append('}');

            var compiled = CSharpScript.Create<object>(code + table, options, typeof(ScriptGlobals));
            Diagnostic error = compiled.Compile().FirstOrDefault(d => d.Severity == DiagnosticSeverity.Error);
            if (error != null)
            {
                int line = error.Location.GetLineSpan().StartLinePosition.Line + 1;
                throw new ScriptParsingException($"Script error on line {line}: {error.GetMessage()}");
            }

            Compilation compilation = compiled.GetCompilation();
            SyntaxTree tree = compilation.SyntaxTrees.Last();
            SemanticModel model = compilation.GetSemanticModel(tree);
            var symbols = tree.GetCompilationUnitRoot().Members.OfType<MethodDeclarationSyntax>()
                .Select(m => model.GetDeclaredSymbol(m)).ToList();
            foreach (FunctionSignature signature in requiredFunctions)
            {
                if (!symbols.Any(s => s.Name == signature.identifier && Matches(s.ReturnType, signature.returnType) &&
                    s.Parameters.Length == signature.arguments.Length &&
                    s.Parameters.Zip(signature.arguments, (p, a) => Matches(p.Type, a.valueType)).All(x => x)))
                {
                    throw new ScriptParsingException($"Script function does not match the required signature: {signature}");
                }
            }

            return new Script(compiled, declarations, dependencies);
        }

        internal static string TypeName(Type type) =>
            keywordTypes.FirstOrDefault(pair => pair.Value == type).Key ?? type.Name;

        private static readonly SymbolDisplayFormat fullName =
            new SymbolDisplayFormat(typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces);

        private static bool Matches(ITypeSymbol symbol, Type type) => symbol.ToDisplayString(fullName) == type.FullName;

        /// <summary>Turns a global or extern declaration into a property over the context, on the same line.</summary>
        private static string TranslateDeclaration(Match match, List<VariableData> list)
        {
            string typeName = match.Groups[3].Value;
            string name = match.Groups[4].Value;
            if (!keywordTypes.TryGetValue(typeName, out Type type) || type == typeof(void))
            {
                throw new ScriptParsingException($"Unsupported type for {match.Groups[2].Value} variable {name}: {typeName}");
            }

            list.Add(new VariableData(name, type));
            string property = $"{match.Groups[1].Value}{typeName} {name} {{ get => __context.GetExistingValue<{typeName}>(\"{name}\"); " +
                $"set => __context.SetExistingValue(\"{name}\", value); }}";
            if (match.Groups[2].Value == "extern")
            {
                return property;
            }

            string value = match.Groups[5].Success ? match.Groups[5].Value : $"default({typeName})";
            return $"{property} __Declare(\"{name}\", typeof({typeName}), ({typeName})({value}));";
        }
    }
}
