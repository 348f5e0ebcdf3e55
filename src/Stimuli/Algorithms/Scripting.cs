using System;
using System.Collections.Generic;
using BGC.Scripting;

namespace Stimuli
{
    /// <summary>
    /// A property group that runs a script. AssessmentInfo.InitializeScripts initializes every such
    /// group of an assessment in ascending InitPriority, before the algorithm is initialized.
    /// </summary>
    public interface IBescriptedPropertyGroup
    {
        int InitPriority { get; }
        void Initialize(GlobalRuntimeContext globalContext);
        void UpdateStateVarRectifier(InputRectificationContainer rectifier);
    }

    /// <summary>
    /// Checks the runtime-context variables of a sequence of stages, visited last to first: a
    /// dependency stays unsatisfied until an earlier stage declares it, and every key keeps one type.
    /// </summary>
    public class InputRectificationContainer
    {
        public readonly List<string> unsatisfiedVariables = new List<string>();
        public readonly Dictionary<string, VariableData> typeMapping = new Dictionary<string, VariableData>();

        public void Update(Script script)
        {
            foreach (VariableData declared in script.GetDeclarations())
            {
                unsatisfiedVariables.Remove(declared.key);
                Map(declared);
            }

            foreach (VariableData dependency in script.GetDependencies())
            {
                if (!unsatisfiedVariables.Contains(dependency.key))
                {
                    unsatisfiedVariables.Add(dependency.key);
                }

                Map(dependency);
            }
        }

        private void Map(VariableData variable)
        {
            if (!typeMapping.TryGetValue(variable.key, out VariableData existing))
            {
                typeMapping.Add(variable.key, variable);
            }
            else if (existing.valueType != variable.valueType)
            {
                throw new KeyMismatchException(variable.key, "Script", variable.valueType, existing.valueType,
                    $"Variable {variable.key} of type {variable.valueType.Name} mismatched existing variable of type {existing.valueType.Name}");
            }
        }
    }

    /// <summary>One runtime-context key used with two types.</summary>
    public class KeyMismatchException : Exception
    {
        public readonly string key;
        public readonly string source;
        public readonly Type newType;
        public readonly Type existingType;

        public KeyMismatchException(string key, string source, Type newType, Type existingType, string message)
            : base(message)
        {
            this.key = key;
            this.source = source;
            this.newType = newType;
            this.existingType = existingType;
        }
    }
}
