// Stand-in for the Unity engine: only the members that the plugin and the host program call.
using System.Collections.Generic;
using RoR2.Skills;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Only a null reference gives false here; in Unity a destroyed object also converts to
        /// false.
        /// </summary>
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null);
    }

    public class MonoBehaviour : Object
    {
    }

    public static class Resources
    {
        // The game's assets that the plugin loads, with their base values.
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>
        {
            ["skilldefs/huntressbody/huntressbodyglaive"] = new SkillDef { canceledFromSprinting = true, cancelSprintingOnActivation = true },
            ["skilldefs/treebotbody/treebotbodyaimmortarrain"] = new SkillDef { baseRechargeInterval = 6f },
            ["skilldefs/treebotbody/treebotbodysonicboom"] = new SkillDef { baseMaxStock = 1 },
            ["skilldefs/toolbotbody/toolbotbodyfiregrenadelauncher"] = new SkillDef { baseRechargeInterval = 1.5f, resetCooldownTimerOnUse = true },
            ["skilldefs/crocobody/crocochainableleap"] = new SkillDef { baseMaxStock = 1 },
            ["skilldefs/captainbody/callsupplydrophealing"] = new SkillDef { baseMaxStock = 1 },
        };

        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out Object asset) ? asset as T : null;
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active { get; set; }
    }
}
