// Stand-in for the game: the types that the plugin edits or hooks. Hooked methods run through Hooks.cs.
using System.Collections.Generic;
using RoR2;

namespace RoR2
{
    public static class Language
    {
        // Texts by token; the game's own are not in this stand-in.
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token) => strings.TryGetValue(token, out string text) ? text : token;
    }

    public enum BuffIndex { HiddenInvincibility }

    public class BuffDef : UnityEngine.Object
    {
        public BuffIndex buffIndex;
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static BuffDef HiddenInvincibility = new BuffDef { buffIndex = BuffIndex.HiddenInvincibility };
        }
    }

    public class CharacterBody
    {
        public float damage;
        public readonly List<KeyValuePair<BuffIndex, float>> timedBuffs = new List<KeyValuePair<BuffIndex, float>>();

        public void AddTimedBuff(BuffDef buffDef, float duration) => AddTimedBuffAuthority(buffDef.buffIndex, duration);

        // A client sends this to the server, here the same process.
        public void AddTimedBuffAuthority(BuffIndex buffType, float duration) => timedBuffs.Add(new KeyValuePair<BuffIndex, float>(buffType, duration));
    }
}

namespace RoR2.Skills
{
    public class SkillDef : UnityEngine.Object
    {
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation;
        public bool resetCooldownTimerOnUse;
        public float baseRechargeInterval;
        public int baseMaxStock;
    }

    public static class SkillCatalog
    {
        public static void Init() => On.RoR2.Skills.SkillCatalog.Call(() => { });
    }
}

namespace EntityStates
{
    public class EntityState
    {
        public CharacterBody characterBody;
    }
}

namespace EntityStates.Commando
{
    public class DodgeState : EntityState
    {
        public void OnEnter() => On.EntityStates.Commando.DodgeState.Call(this, self => { });
    }
}

namespace EntityStates.Croco
{
    public class ChainableLeap : EntityState
    {
        public void DoImpactAuthority() => On.EntityStates.Croco.ChainableLeap.Call(this, self => { });
    }
}

namespace EntityStates.Loader
{
    public class ThrowPylon : EntityState
    {
        public static float damageCoefficient = 1f;

        public void OnEnter() => On.EntityStates.Loader.ThrowPylon.Call(this, self => { });
    }
}

namespace EntityStates.Treebot
{
    public class TreebotFireFruitSeed : EntityState
    {
        public float damageCoefficient = 3.3f;

        public void OnEnter() => On.EntityStates.Treebot.TreebotFireFruitSeed.Call(this, self => { });
    }
}

namespace EntityStates.Engi.Mine
{
    public class Detonate : EntityState
    {
        public float damageCoefficient = 3f;
        public float blastDamage;

        // Runs Explode, edited where an IL hook is added.
        public void OnEnter() => IL.EntityStates.Engi.Mine.Detonate.Call(this);

        // The blast as the game sets it up; only its damage is recorded. Its locals put the damage
        // in local 4, where the plugin's IL hook looks for it (in the Debug build).
        public void Explode()
        {
            CharacterBody attacker = characterBody;
            float radius = 4f;
            float force = 0f;
            float procCoefficient = 1f;
            float damage;
            blastDamage = (damage = attacker.damage) * damageCoefficient;
        }
    }
}
