// The host program: loads the plugins named on the command line as BepInEx does, plays the game's part
// that they change and prints the results.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using EntityStates;
using EntityStates.Commando;
using EntityStates.Croco;
using EntityStates.Engi.Mine;
using EntityStates.Loader;
using EntityStates.Treebot;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (string plugin in args)
            {
                Chainloader.LoadPlugin(plugin);
            }
            NetworkServer.active = true;
            SkillCatalog.Init();
            SkillDef glaive = Skill("huntressbody/huntressbodyglaive");
            SkillDef launcher = Skill("toolbotbody/toolbotbodyfiregrenadelauncher");
            Print("glaive canceledFromSprinting", glaive.canceledFromSprinting);
            Print("glaive cancelSprintingOnActivation", glaive.cancelSprintingOnActivation);
            Print("drill baseRechargeInterval", Skill("treebotbody/treebotbodyaimmortarrain").baseRechargeInterval);
            Print("disperse baseMaxStock", Skill("treebotbody/treebotbodysonicboom").baseMaxStock);
            Print("scrap launcher baseRechargeInterval", launcher.baseRechargeInterval);
            Print("scrap launcher resetCooldownTimerOnUse", launcher.resetCooldownTimerOnUse);
            Print("leap baseMaxStock", Skill("crocobody/crocochainableleap").baseMaxStock);
            Print("healing beacon baseMaxStock", Skill("captainbody/callsupplydrophealing").baseMaxStock);
            foreach (string skill in "HUNTRESS_SECONDARY HUNTRESS COMMANDO_UTILITY ENGI_SECONDARY LOADER_SPECIAL CROCO_UTILITY_ALT1 TREEBOT_SPECIAL_ALT1 CAPTAIN_SUPPLY_HEAL".Split(' '))
            {
                Print(skill + "_DESCRIPTION", Language.GetString(skill + "_DESCRIPTION"));
            }
            foreach (bool server in new[] { true, false })
            {
                NetworkServer.active = server;
                string side = server ? " as server" : " as client";
                Print("roll buffs" + side, Buffs(new DodgeState { characterBody = Body() }, state => state.OnEnter()));
                Print("leap landing buffs" + side, Buffs(new ChainableLeap { characterBody = Body() }, state => state.DoImpactAuthority()));
            }
            new ThrowPylon().OnEnter();
            Print("pylon damageCoefficient", ThrowPylon.damageCoefficient);
            var seed = new TreebotFireFruitSeed();
            seed.OnEnter();
            Print("fruit seed damageCoefficient", seed.damageCoefficient);
            var mine = new Detonate { characterBody = Body() };
            mine.OnEnter();
            Print("mine blast damage", mine.blastDamage);
        }

        private static SkillDef Skill(string path) => Resources.Load<SkillDef>("skilldefs/" + path);

        private static CharacterBody Body() => new CharacterBody { damage = 12f };

        private static string Buffs<T>(T state, Action<T> run) where T : EntityState
        {
            run(state);
            return string.Join(", ", state.characterBody.timedBuffs.Select(buff => buff.Key + " for " + buff.Value + " s").DefaultIfEmpty("none"));
        }

        private static void Print(string name, object value) => Console.WriteLine(name + ": " + value);
    }
}
