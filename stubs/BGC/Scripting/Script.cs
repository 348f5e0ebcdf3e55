// Replacement for the maker's tools library (BGC.Scripting): a parsed script and the state of one run of it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.Scripting;

namespace BGC.Scripting
{
    public class Script
    {
        private readonly Script<object> compiled;
        private readonly List<VariableData> declarations;
        private readonly List<VariableData> dependencies;

        internal Script(Script<object> compiled, List<VariableData> declarations, List<VariableData> dependencies)
        {
            this.compiled = compiled;
            this.declarations = declarations;
            this.dependencies = dependencies;
        }

        /// <summary>Variables the script declares in the runtime context.</summary>
        public IEnumerable<VariableData> GetDeclarations() => declarations;

        /// <summary>Variables the script expects an earlier stage to have declared.</summary>
        public IEnumerable<VariableData> GetDependencies() => dependencies;

        /// <summary>Runs the script's top level, giving it fresh state bound to the global context.</summary>
        public ScriptRuntimeContext PrepareScript(GlobalRuntimeContext globalContext)
        {
            var globals = new ScriptGlobals { __context = globalContext };
            // Run off the frame loop's synchronization context so blocking on it cannot deadlock.
            ScriptState<object> state = Task.Run(() => compiled.RunAsync(globals)).GetAwaiter().GetResult();
            return new ScriptRuntimeContext(globalContext, (Dictionary<string, Func<object[], object>>)state.ReturnValue);
        }

        public void ExecuteFunction(string functionName, ScriptRuntimeContext context, params object[] arguments) =>
            context.Invoke(functionName, arguments);

        public T ExecuteFunction<T>(string functionName, ScriptRuntimeContext context, params object[] arguments)
        {
            object value = context.Invoke(functionName, arguments);
            return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T));
        }
    }

    /// <summary>One prepared run of a script: its own variables and its functions.</summary>
    public class ScriptRuntimeContext
    {
        private readonly Dictionary<string, Func<object[], object>> functions;

        public GlobalRuntimeContext GlobalContext { get; }

        internal ScriptRuntimeContext(GlobalRuntimeContext globalContext, Dictionary<string, Func<object[], object>> functions)
        {
            GlobalContext = globalContext;
            this.functions = functions;
        }

        internal object Invoke(string functionName, object[] arguments)
        {
            if (!functions.TryGetValue(functionName, out Func<object[], object> function))
            {
                throw new MissingMethodException($"Script has no function {functionName}");
            }

            return function(arguments);
        }
    }

    /// <summary>What a running script sees besides its own code; the names are kept out of the scripts' way.</summary>
    public class ScriptGlobals
    {
        public GlobalRuntimeContext __context;

        public void __Declare(string key, Type valueType, object value)
        {
            if (!__context.VariableExists(key))
            {
                __context.DeclareVariable(key, valueType, value);
            }
        }

        public T __Arg<T>(object[] arguments, int index) =>
            arguments[index] is T typed ? typed : (T)Convert.ChangeType(arguments[index], typeof(T));
    }
}
