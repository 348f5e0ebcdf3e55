using System.Collections.Generic;
using System.Linq;
using LightJson;

namespace Study
{
    /// <summary>
    /// A battery: stages run in order. Its file is { "Name": ..., "Stages": [ stage, ... ] }
    /// (see BatteryStage.Parse).
    /// </summary>
    public class Battery
    {
        public string Name;
        public List<BatteryStage> Stages = new List<BatteryStage>();

        public static Battery Parse(JsonObject data) => new Battery
        {
            Name = data["Name"].AsString,
            Stages = (data["Stages"].AsJsonArray ?? new JsonArray())
                .Select(x => BatteryStage.Parse(x.AsJsonObject ?? new JsonObject()))
                .ToList()
        };
    }
}
