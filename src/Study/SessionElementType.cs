/*
 * Enumerates session element kinds, with MAX declared last at value five.
 */
namespace Study
{
    public enum SessionElementType
    {
        Battery,
        Message,
        Script,
        End,
        ScriptedEnd,
        MAX
    }
}
