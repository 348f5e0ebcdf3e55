// Replacement for the maker's tools library (BGC.Study): loads the participant's protocol and steps through it.
using System.Collections.Generic;
using System.Linq;
using LightJson;
using BGC.IO;
using BGC.Users;

namespace BGC.Study
{
    /// <summary>
    /// Runs the logged-in user's protocol. A protocol set is the file Protocols/&lt;set&gt;.json under the
    /// data path:
    /// { "Protocols": [ { "Id": 1, "Name": "key", "Sessions": [ sessionId, ... ] } ],
    ///   "Sessions": [ { "Id": 1, "Elements": [ elementId, ... ] } ],
    ///   "SessionElements": [ { "Id": 1, "ElementType": "Battery", ...fields of the element } ] }
    /// The user's position (SessionNumber, ElementNumber) is kept in the user's settings.
    /// </summary>
    public static class ProtocolManager
    {
        private const string SessionNumberKey = "SessionNumber";
        private const string ElementNumberKey = "ElementNumber";
        private const string ElementStartedKey = "ElementStarted";

        public static Protocol currentProtocol { get; private set; }

        /// <summary>Index of the current session in the protocol.</summary>
        public static int SessionNumber
        {
            get => PlayerData.GetInt(SessionNumberKey);
            set => PlayerData.SetInt(SessionNumberKey, value);
        }

        /// <summary>Index of the current (not yet completed) element in the session.</summary>
        public static int ElementNumber
        {
            get => PlayerData.GetInt(ElementNumberKey);
            set
            {
                PlayerData.SetInt(ElementNumberKey, value);
                PlayerData.SetBool(ElementStartedKey, false);
            }
        }

        /// <summary>True once an element of the current session was started and the session is not done.</summary>
        public static bool SessionInProgress => ElementNumber > 0 || PlayerData.GetBool(ElementStartedKey);

        /// <summary>
        /// Loads the protocol named protocolKey from the protocol set and moves the user to the
        /// session and element given.
        /// </summary>
        public static ProtocolStatus TryUpdateProtocol(string protocolSet, string protocolKey, int sessionNumber, int elementNumber)
        {
            currentProtocol = null;

            JsonObject set = null;
            if (string.IsNullOrEmpty(protocolSet)
                || !FileWriter.ReadJson(DataManagement.PathForDataFile("Protocols", protocolSet + ".json"),
                    json => set = json.AsJsonObject)
                || set == null)
            {
                return ProtocolStatus.Uninitialized;
            }

            Protocol protocol = ParseProtocol(set, protocolKey);
            if (protocol == null)
            {
                return ProtocolStatus.InvalidProtocol;
            }

            currentProtocol = protocol;
            if (SessionNumber != sessionNumber)
            {
                SessionNumber = sessionNumber;
            }
            if (ElementNumber != elementNumber)
            {
                ElementNumber = elementNumber;
            }

            if (sessionNumber >= protocol.sessions.Count)
            {
                return ProtocolStatus.Finished;
            }

            if (elementNumber >= protocol.sessions[sessionNumber].Session.sessionElements.Count)
            {
                return ProtocolStatus.SessionElementLimitExceeded;
            }

            return ProtocolStatus.Normal;
        }

        /// <summary>
        /// Runs the current element. When the session has no element left, the user moves on to the
        /// next session and nothing runs (SessionElementFinished).
        /// </summary>
        public static ProtocolStatus ExecuteNextElement(bool resuming)
        {
            if (currentProtocol == null)
            {
                return ProtocolStatus.Uninitialized;
            }

            if (SessionNumber >= currentProtocol.sessions.Count)
            {
                return ProtocolStatus.Finished;
            }

            List<SessionElementReference> elements = currentProtocol.sessions[SessionNumber].Session.sessionElements;
            if (ElementNumber >= elements.Count)
            {
                return FinishSession();
            }

            PlayerData.SetBool(ElementStartedKey, true);
            elements[ElementNumber].Element.ExecuteElement(resuming);
            return ProtocolStatus.Normal;
        }

        /// <summary>
        /// Marks the current element done and saves. Normal when the session has more elements
        /// (run the next with ExecuteNextElement), SessionElementFinished when the session is done,
        /// Finished when the protocol is done.
        /// </summary>
        public static ProtocolStatus CompleteElement()
        {
            if (currentProtocol == null)
            {
                return ProtocolStatus.Uninitialized;
            }

            ElementNumber++;
            if (SessionNumber < currentProtocol.sessions.Count
                && ElementNumber < currentProtocol.sessions[SessionNumber].Session.sessionElements.Count)
            {
                PlayerData.Save();
                return ProtocolStatus.Normal;
            }

            return FinishSession();
        }

        private static ProtocolStatus FinishSession()
        {
            SessionNumber++;
            ElementNumber = 0;
            PlayerData.Save();
            return SessionNumber >= currentProtocol.sessions.Count ? ProtocolStatus.Finished : ProtocolStatus.SessionElementFinished;
        }

        /// <summary>The protocol of the name with its sessions and elements, or null when any is missing.</summary>
        private static Protocol ParseProtocol(JsonObject set, string protocolKey)
        {
            JsonValue protocolData = (set["Protocols"].AsJsonArray ?? new JsonArray())
                .FirstOrDefault(x => x["Name"].AsString == protocolKey);
            if (!protocolData.IsJsonObject)
            {
                return null;
            }

            var elements = new Dictionary<int, SessionElement>();
            foreach (JsonValue elementData in set["SessionElements"].AsJsonArray ?? new JsonArray())
            {
                SessionElement element = SessionElement.Parse(elementData.AsJsonObject ?? new JsonObject());
                if (element == null)
                {
                    UnityEngine.Debug.LogError($"Unknown session element: {elementData}");
                    return null;
                }
                elements[element.id] = element;
            }

            var sessions = new Dictionary<int, Session>();
            foreach (JsonValue sessionData in set["Sessions"].AsJsonArray ?? new JsonArray())
            {
                var session = new Session { id = sessionData["Id"].AsInteger };
                foreach (JsonValue elementId in sessionData["Elements"].AsJsonArray ?? new JsonArray())
                {
                    if (!elements.TryGetValue(elementId.AsInteger, out SessionElement element))
                    {
                        return null;
                    }
                    session.sessionElements.Add(new SessionElementReference { id = elementId.AsInteger, Element = element });
                }
                sessions[session.id] = session;
            }

            var protocol = new Protocol { id = protocolData["Id"].AsInteger, name = protocolKey };
            foreach (JsonValue sessionId in protocolData["Sessions"].AsJsonArray ?? new JsonArray())
            {
                if (!sessions.TryGetValue(sessionId.AsInteger, out Session session))
                {
                    return null;
                }
                protocol.sessions.Add(new SessionReference { id = sessionId.AsInteger, Session = session });
            }
            return protocol;
        }
    }
}
