/*
 * Builds stimuli by loading WAV files from the Modules/Custom data directory, with the file chosen
 * by a pluggable import scheme. CustomImportStimulus holds the scheme and creates a
 * CustomImportRenderer. The renderer's BuildBuffer asks the scheme for the target or standard
 * path, loads that file and standardizes its RMS. The fixed scheme returns a set path or one
 * derived from it, and the controlled scheme reads a controlled string. The scripted scheme runs a
 * user script: Initialize once, then at each Trial phase NextTrial and two GetFilepath calls whose
 * results are cached for later reads.
 */
using System;

using UnityEngine;

using BGC.Audio;
using BGC.Audio.Filters;
using BGC.IO;

using Stimuli.Exceptions;

namespace Stimuli.Custom
{
    public class CustomImportRenderer : SoundBase
    {
        /// <summary>
        /// Casts the stored base stimulus back; this is null if stimBase is not a
        /// CustomImportStimulus.
        /// </summary>
        private CustomImportStimulus Stimulus { get { return stimBase as CustomImportStimulus; } }

        public CustomImportRenderer(CustomImportStimulus stimulus) : base(stimulus) { }


        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            // The scheme's path is taken relative to Modules/Custom under the data directory; e.g.
            // test.wav resolves to test.wav in that folder.
            string absolutePath = System.IO.Path.Combine(DataManagement.PathForDataSubDirectory("Modules", "Custom"), Stimulus.ImportScheme.GetFilepath(target));

            IBGCStream importStream;
            if(!WaveEncoding.LoadBGCStream(absolutePath, out importStream))
            {
                // A failed load aborts composition and reports the stimulus group's path, so the
                // error can be traced to this setting.
                throw new StimulusCompositionException("Unable to load WAV file: " + absolutePath, this.Stimulus.GetGroupPath());
            }

            // The loaded stream's RMS is standardized, so files recorded at different levels come
            // out alike.
            return importStream.StandardizeRMS();
        }
    }

    [PropertyChoiceTitle("Custom Import")]
    [PropertyChoiceInfo("Import a custom WAV file stimulus from \"Modules/Custom/\" in the filesystem.")]
    public class CustomImportStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedImportScheme),
                         typeof(ScriptedImportScheme),
                         typeof(ControlledImportScheme)
                        )
        ]
        public IImportScheme ImportScheme { get; set; }

        public override SoundBase ConstructSound() { return new CustomImportRenderer(this); }
    }


    [StringFieldDisplay("Value", "Filepath", "test.wav")]
    [StringFieldDisplay("StandardValue", "Filepath", "standard.wav")]
    public class FixedImportScheme : SimpleValueStore<string>, IImportScheme
    {
        [AppendSelection(typeof(MirroredStandardBehavior<string>),
                         typeof(SplitStandardBehavior<string>)
                        )
        ]
        public IStandardBehavior<string> StandardBehavior { get; set; }

        /// <summary>
        /// The target uses Value directly; the standard is derived from Value by the chosen
        /// StandardBehavior.
        /// </summary>
        string IImportScheme.GetFilepath(bool target) { return target ? Value : StandardBehavior.GetStandard(Value); }
    }

    [PropertyChoiceTitle("Scripted")]
    [ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
    [PropertyChoiceInfo("Scripts govern the selection of stimulus files.\n" +
                        "Initialize will be called before running the task.\n" +
                        "Between each trial, NextTrial will be called, followed by GetFilepath(true) and GetFilepath(false), to cache the result.")
    ]
    public class ScriptedImportScheme : StimulusPropertyGroup, IImportScheme, IBescriptedPropertyGroup
    {
        /// <summary>
        /// Template shown in the script field; it defines the three functions the parser below is
        /// given as signatures.
        /// </summary>
        private const string DEFAULT_SCRIPT =
        "//Initialize the Scripted Import Stimulus\r\n" +
        "void Initialize() { }\r\n" +
        "\r\n" +
        "//Notification that we are generating a new trial\r\n" +
        "void NextTrial() { }\r\n" +
        "\r\n" +
        "//Determine file to load\r\n" +
        "string GetFilepath(bool target)\r\n" +
        "{\r\n" +
        "    if (target)\r\n" +
        "    {\r\n" +
        "        return \"TargetTest.wav\";\r\n" +
        "    }\r\n" +
        "    else\r\n" +
        "    {\r\n" +
        "        return \"ExampleTest.wav\";\r\n" +
        "    }\r\n" +
        "}";

        [DisplayInputField("Script")]
        public string Script { get; set; }

        private BGC.Scripting.Script scriptObject;
        private BGC.Scripting.ScriptRuntimeContext context;
        /// <summary>
        /// Paths computed at the last Trial phase; both are null until the first Trial phase has
        /// run.
        /// </summary>
        private string cachedTarget;
        private string cachedStandard;

        public override void InitiatePhase(GenerationPhase phase)
        {
            // Only Trial phases advance the script. NextTrial runs before GetFilepath so the
            // script can change its choice, and both paths are fetched now so every read during
            // the trial sees the same pair.
            if(phase == GenerationPhase.Trial)
            {
                scriptObject.ExecuteFunction("NextTrial", context);
                cachedTarget = scriptObject.ExecuteFunction<string>("GetFilepath", context, true);
                cachedStandard = scriptObject.ExecuteFunction<string>("GetFilepath", context, false);
            }
        }


        int IBescriptedPropertyGroup.InitPriority { get { return 2; } }

        void IBescriptedPropertyGroup.Initialize(BGC.Scripting.GlobalRuntimeContext globalContext)
        {
            // Parses the script against the three function signatures this scheme calls.
            scriptObject = BGC.Scripting.ScriptParser.LexAndParseScript(Script, new BGC.Scripting.FunctionSignature[]
                {
                    new BGC.Scripting.FunctionSignature("Initialize", typeof(void)),
                    new BGC.Scripting.FunctionSignature("NextTrial", typeof(void)),
                    new BGC.Scripting.FunctionSignature("GetFilepath", typeof(string), new BGC.Scripting.VariableData("target", typeof(bool)))
                });
            // The prepared context carries the script's state across calls, so it must exist
            // before any InitiatePhase call uses it.
            context = scriptObject.PrepareScript(globalContext);
            scriptObject.ExecuteFunction("Initialize", context);
        }

        void IBescriptedPropertyGroup.UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // Parses a throwaway copy only to read its variables; the running script and its
            // context are untouched.
            BGC.Scripting.Script temporaryScript = BGC.Scripting.ScriptParser.LexAndParseScript(Script, new BGC.Scripting.FunctionSignature[]
                {
                    new BGC.Scripting.FunctionSignature("Initialize", typeof(void)),
                    new BGC.Scripting.FunctionSignature("NextTrial", typeof(void)),
                    new BGC.Scripting.FunctionSignature("GetFilepath", typeof(string), new BGC.Scripting.VariableData("target", typeof(bool)))
                });

            // Declared variables satisfy earlier dependencies and must match the type of any
            // existing entry; e.g. a key already mapped as int and declared here as double throws
            // KeyMismatchException.
            var declarations = temporaryScript.GetDeclarations();
            foreach(var declaredVariable in declarations)
            {
                if(rectifier.unsatisfiedVariables.Contains(declaredVariable.key))
                {
                    rectifier.unsatisfiedVariables.Remove(declaredVariable.key);
                }

                if(rectifier.typeMapping.ContainsKey(declaredVariable.key))
                {
                    if(declaredVariable.valueType != rectifier.typeMapping[declaredVariable.key].valueType)
                    {
                        throw new KeyMismatchException(declaredVariable.key, "Script", declaredVariable.valueType, rectifier.typeMapping[declaredVariable.key].valueType, "Variable " + declaredVariable.key + " of type " + declaredVariable.valueType.Name + " mismatched existing variable of type " + rectifier.typeMapping[declaredVariable.key].valueType.Name);
                    }
                }
                else
                {
                    rectifier.typeMapping.Add(declaredVariable.key, declaredVariable);
                }
            }

            // Variables the script reads are marked unsatisfied unless already listed, and are
            // type-checked the same way. Because this runs after the declarations loop, a key
            // found in both lists ends up in unsatisfiedVariables.
            var dependencies = temporaryScript.GetDependencies();
            foreach(var dependentVariable in dependencies)
            {
                if(!rectifier.unsatisfiedVariables.Contains(dependentVariable.key))
                {
                    rectifier.unsatisfiedVariables.Add(dependentVariable.key);
                }

                if(rectifier.typeMapping.ContainsKey(dependentVariable.key))
                {
                    if(dependentVariable.valueType != rectifier.typeMapping[dependentVariable.key].valueType)
                    {
                        throw new KeyMismatchException(dependentVariable.key, "Script", dependentVariable.valueType, rectifier.typeMapping[dependentVariable.key].valueType, "Variable " + dependentVariable.key + " of type " + dependentVariable.valueType.Name + " mismatched existing variable of type " + rectifier.typeMapping[dependentVariable.key].valueType.Name);
                    }
                }
                else
                {
                    rectifier.typeMapping.Add(dependentVariable.key, dependentVariable);
                }
            }
        }


        /// <summary>
        /// Returns the pair cached at the last Trial phase rather than calling the script.
        /// </summary>
        string IImportScheme.GetFilepath(bool target) { return target ? cachedTarget : cachedStandard; }
    }


    [StringFieldDisplay("StandardValue", "Filepath", "standard.wav")]
    public class ControlledImportScheme : ControlledStringProperty, IImportScheme
    {
        /// <summary>
        /// GetValue picks the target or the standard string held by the controlled property.
        /// </summary>
        string IImportScheme.GetFilepath(bool target) { return GetValue(target); }
    }
}
