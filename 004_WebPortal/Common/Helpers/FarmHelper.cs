using Newtonsoft.Json;

namespace WebPortal.Common.Helpers
{
    public static class FarmHelper
    {
        /// <summary>This server controls a farm when its farm.json lists servers.</summary>
        public static bool IsFarmController()
        {
            if (!File.Exists(Api.Farm.ConfigFile))
                return false;
            var farm = JsonConvert.DeserializeObject<Api.Farm>(File.ReadAllText(Api.Farm.ConfigFile));
            return farm?.Servers.Count > 0;
        }
    }
}
