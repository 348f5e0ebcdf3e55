// Replacement for the maker's tools library (BGC.Study): the protocol model (protocols of sessions of elements).
using System;
using System.Collections.Generic;
using System.Linq;
using LightJson;

namespace BGC.Study
{
    /// <summary>A protocol: the sessions a participant goes through, in order.</summary>
    public class Protocol
    {
        public int id;
        public string name;
        public List<SessionReference> sessions = new List<SessionReference>();
    }

    /// <summary>A session as placed in a protocol; the same session may be placed several times.</summary>
    public class SessionReference
    {
        public int id;
        public Session Session;
    }

    /// <summary>A session: the elements run in one sitting, in order.</summary>
    public class Session
    {
        public int id;
        public List<SessionElementReference> sessionElements = new List<SessionElementReference>();
    }

    /// <summary>An element as placed in a session.</summary>
    public class SessionElementReference
    {
        public int id;
        public SessionElement Element;
    }

    /// <summary>
    /// One step of a session (a battery, a message, ...), defined by the program. The protocol file
    /// names its kind with "ElementType": X, which is the class named XSessionElement (e.g. "Battery"
    /// for Study.BatterySessionElement); the class needs a parameterless constructor.
    /// </summary>
    public abstract class SessionElement
    {
        public int id;

        /// <summary>Reads the element's own fields from its entry in the protocol file.</summary>
        public abstract void Deserialize(JsonObject data);

        /// <summary>
        /// Runs the element. When it is done the program calls ProtocolManager.CompleteElement().
        /// </summary>
        /// <param name="resuming">True when the element was started before and is taken up again.</param>
        public abstract void ExecuteElement(bool resuming);

        private static Dictionary<string, Type> elementTypes;

        /// <summary>Builds the element of the entry's ElementType, or null when no such element exists.</summary>
        internal static SessionElement Parse(JsonObject data)
        {
            if (elementTypes == null)
            {
                // Element classes live in this assembly or in one that references it.
                string libraryName = typeof(SessionElement).Assembly.GetName().Name;
                elementTypes = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(x => x == typeof(SessionElement).Assembly
                        || x.GetReferencedAssemblies().Any(y => y.Name == libraryName))
                    .SelectMany(x => x.GetTypes())
                    .Where(x => x.IsSubclassOf(typeof(SessionElement)) && !x.IsAbstract && x.Name.EndsWith("SessionElement"))
                    .GroupBy(x => x.Name.Substring(0, x.Name.Length - "SessionElement".Length))
                    .ToDictionary(x => x.Key, x => x.First());
            }

            if (!elementTypes.TryGetValue(data["ElementType"].AsString ?? "", out Type type))
            {
                return null;
            }

            var element = (SessionElement)Activator.CreateInstance(type);
            element.id = data["Id"].AsInteger;
            element.Deserialize(data);
            return element;
        }
    }
}
