global using static Stimuli.UI.InputFields;
