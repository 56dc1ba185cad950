/*
 * Applies a set of survivor skill tweaks when the plugin loads. Awake binds one config entry per
 * tweak, rewrites the matching skill descriptions through LanguageAPI, and installs the hooks.
 * On-hooks either override a state value before the original OnEnter runs or add an invincibility
 * buff after the original code. An IL hook scales a value in the mine explosion, and a
 * SkillCatalog.Init hook edits the loaded SkillDef assets. The description text and SkillDef edits
 * read the config values once, while the state hooks read .Value each time they run.
 */
using BepInEx;
using EntityStates;
using EntityStates.Croco;
using EntityStates.Engi.Mine;
using EntityStates.Loader;
using EntityStates.Treebot;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using R2API;
using RoR2.Skills;
using RoR2;
using System;
using BepInEx.Configuration;
using R2API.Utils;
using UnityEngine;
using BepInEx.Bootstrap;
using UnityEngine.Networking;
using EntityStates.Commando;


namespace QuaneRex
{
    /// <summary>
    /// Declares the R2API submodules the plugin depends on; LanguageAPI supplies the description
    /// overrides used in TextChange.
    /// </summary>
    [R2APISubmoduleDependency(
    "LanguageAPI", "RecalculateStatsAPI"
    )]
    [BepInPlugin("com.Dradetix.SmallSurvivorTweaks", "Small Survivor Tweaks", "1.0.0")]
    public class SmallSurivivorTweaks : BaseUnityPlugin
    {
        // Values
        public static ConfigEntry<float> CommandoInvic { get; set; }
        /// <summary>
        /// Read in two places: it decides whether the Huntress text is replaced and whether the
        /// glaive SkillDef stops cancelling sprint.
        /// </summary>
        public ConfigEntry<bool> HuntressAgile { get; private set; }
        public ConfigEntry<float> MultRecharge { get; private set; }
        public ConfigEntry<bool> MultResetCoolDown { get; private set; }
        public ConfigEntry<float> EngiMine { get; private set; }
        public ConfigEntry<float> LoaderPylon { get; private set; }
        public ConfigEntry<float> AcridFrenzy { get; private set; }
        public ConfigEntry<float> RexDrill { get; private set; }
        /// <summary>
        /// Integer entries assigned directly to baseMaxStock, so they set a stock count rather than
        /// scaling one.
        /// </summary>
        public ConfigEntry<int> RexDisperse { get; private set; }
        public ConfigEntry<float> RexHarvest { get; private set; }
        public ConfigEntry<int> CaptainHealing { get; private set; }
        /// <summary>
        /// Code-level switches, not bound to config, that gate the matching blocks in SkillChange;
        /// with AcridBuff false, the Acrid stock block is skipped.
        /// </summary>
        private bool RexBuffs = true;
        private bool Multbuffs = true;
        private bool AcridBuff = false;
        private bool CaptHealingBuff = true;



        /// <summary>
        /// Every entry is bound before any hook or TextChange runs, since those read the entries'
        /// .Value.
        /// </summary>
        public void Awake()
        {
            Logger.LogMessage("Execute Order 69");

            // Values
            CommandoInvic = Config.Bind("SmallSurvivorTweaks", "CommandoInvic", 0.5f, "How long does commando get invicibility for on his combat roll. Vanilla is 0 seconds.");
            HuntressAgile = Config.Bind("SmallSurvivorTweaks", "HuntressAgile", true, "Gives Huntresses glaive attack the agile attribute, allowing her to continue sprinting while using it. In vanilla this is false.");
            MultRecharge = Config.Bind("SmallSurvivorTweaks", "MultRecharge", 2.5f, "Base time for Scrap Launcher to reload. In vanilla this is 1.5s.");
            MultResetCoolDown = Config.Bind("SmallSurvivorTweaks", "MultResetCoolDown", false, "Allows scrap launcher to start recharging after the first stock is used and will refresh all when finished. In vanilla this is true, which means that firing would reset cooldown.");
            EngiMine = Config.Bind("SmallSurvivorTweaks", "EngiMine", 1.5f, "Scaling of Engineers default mine ability for both armed and disarmed state. In vanilla this is 1, or 900% at fully armed.");
            LoaderPylon = Config.Bind("SmallSurvivorTweaks", "LoaderPylon", 2f, "Scaling of Loader's Pylon Damage. In vanilla this is 1, or 100% for each burst of electricity.");
            AcridFrenzy = Config.Bind("SmallSurvivorTweaks", "AcridFrenzy", 0.5f, "Duration of the invicibility acrid gets when landing frenzy leap. In vanilla this is 0.");
            RexDrill = Config.Bind("SmallSurvivorTweaks", "RexDrill", 4.5f, "Base recharge duration of Rex's Driective Drill Ability. In vanilla this is 6s.");
            RexDisperse = Config.Bind("SmallSurvivorTweaks", "RexDisperse", 2, "Base stock of Rex's Directive Disperse ablity. In vanilla this is 1.");
            RexHarvest = Config.Bind("SmallSurvivorTweaks", "RexHarvest", 4.2f, "Damage scale of Rex's Harvest / Fruiting ability. In vanilla this is 3.3.");
            CaptainHealing = Config.Bind("SmallSurvivorTweaks", "CaptainHealing", 2, "Base Stock of Captain's Healing Beacon. In Vanilla this is 1.");





            // Functions
            On.RoR2.Skills.SkillCatalog.Init += SkillChange;
            // Runs once at load, so the descriptions show the config values as they stood at
            // startup.
            TextChange();
            RexChange();
            MineChange();
            CommandoChange();
            NewCrocoChange();
            LoaderChange();
        }



        private void TextChange()
        {

            // The descriptions use 300% and 900% as base values; with the default 1.5 they read
            // 450% and 1350%, and a LoaderPylon of 2 gives 200%.
            float mine = EngiMine.Value * 300f;
            float mineArmed = EngiMine.Value * 900f;
            float pylon = LoaderPylon.Value * 100f;
            float harvest = RexHarvest.Value * 100f;


            // Without Agile the vanilla Huntress strings are left alone, so the text matches the
            // unmodified glaive.
            if (HuntressAgile.Value)
            {
                LanguageAPI.Add("HUNTRESS_SECONDARY_DESCRIPTION", string.Format("<style=cIsUtility>Agile</style>. Throw a seeking glaive that bounces up to <style=cIsDamage>6</style> times for <style=cIsDamage>250% damage</style>. Damage increases by <style=cIsDamage>10%</style> per bounce."));
                LanguageAPI.Add("HUNTRESS_DESCRIPTION", string.Format("The Huntress is an extremely mobile but fragile survivor with a high damage output. <style=cSub>\r\n\r\n< ! > Remember that Strafe can be uniquely used while sprinting, allowing you to move at high speeds while still taking out potential threats.\r\n\r\n< ! > Blink and Arrow Rain can be used to reposition closer or used as a dodge in a tight spot.\r\n\r\n< ! > Laser Glaive will take out pairs of tough targets quickly as it bounces between the two. \r\n\r\n< ! > Arrow Rain has extremely high damage output and also slows enemies inside, making it great for tough, fast enemies.</style>\r\n"));
            }
            
            // The duration is formatted as given, so the default 0.5 reads "0.5 seconds".
            LanguageAPI.Add("COMMANDO_UTILITY_DESCRIPTION", string.Format("<style=cIsUtility>Roll</style> a short distance while being <style=cIsHealing>invincible</style> for {0} seconds", CommandoInvic.Value));
            LanguageAPI.Add("ENGI_SECONDARY_DESCRIPTION", string.Format("Place a two-stage mine that deals <style=cIsDamage>{0}% damage</style>, or <style=cIsDamage>{1}% damage</style> if fully armed. Can place up to 4.", mine, mineArmed));
            LanguageAPI.Add("LOADER_SPECIAL_DESCRIPTION", string.Format("Throw a floating pylon that <style=cIsDamage>zaps</style> up to <style=cIsDamage>6</style> nearby enemies for <style=cIsDamage>{0}% damage</style>. Can be <style=cIsUtility>grappled</style>.", pylon));
            // The invincibility wording is added only for a positive duration; at 0 or below the
            // vanilla text remains.
            if (AcridFrenzy.Value > 0) { LanguageAPI.Add("CROCO_UTILITY_ALT1_DESCRIPTION", string.Format("<style=cIsDamage>Stunning</style> and <style=cIsHealing>Invincible</style> when landing. Leap in the air, dealing <style=cIsDamage>550% damage</style>. <style=cIsUtility>Reduce</style> the cooldown by <style=cIsUtility>2s</style> for every enemy hit.")); }
            LanguageAPI.Add("TREEBOT_SPECIAL_ALT1_DESCRIPTION", string.Format("Fire a bolt that deals <style=cIsDamage>{0}% damage</style> and <style=cIsDamage>injects</style> an enemy. On death, drop multiple <style=cIsHealing>healing fruits</style> that heal for <style=cIsHealing>25% HP</style>.", harvest));
            // A stock of 1 matches vanilla, so the text is replaced only for 2 or more.
            if (CaptainHealing.Value > 1) { LanguageAPI.Add("CAPTAIN_SUPPLY_HEAL_DESCRIPTION", string.Format("<style=cIsHealing>Heal</style> all nearby allies for <style=cIsHealing>10%</style></style> of their <style=cIsHealing>maximum health</style> every second. Base stock of <style=cIsUtility>{0}</style>.", CaptainHealing.Value)); }
        }
        
        public void LoaderChange()
        {
            // ThrowPylon.damageCoefficient is assigned through the type, so the value applies to
            // every pylon thrown afterwards, not only to this state.
            On.EntityStates.Loader.ThrowPylon.OnEnter += (orig, self) =>
            {
                // Reads the field by name through the R2API reflection helper; the override is
                // applied only when that value is nonzero.
                float damageCoefficient = self.GetFieldValue<float>("damageCoefficient");
                bool check = self != null;

                
                if (damageCoefficient != 0f && check) { ThrowPylon.damageCoefficient = LoaderPylon.Value; }

                // orig runs after the assignment, so the new coefficient is already set when the
                // original OnEnter runs.
                orig(self);
            };
        }
        public void RexChange()
        {

            // Same pattern as the pylon hook, but the coefficient is written to this state
            // instance before orig.
            On.EntityStates.Treebot.TreebotFireFruitSeed.OnEnter += (orig, self) =>
            {
                float damageCoefficient = self.GetFieldValue<float>("damageCoefficient");
                bool check = self != null;


                if (damageCoefficient != 0f && check) { self.damageCoefficient = RexHarvest.Value; }

                orig(self);
            };


        }

        public void CommandoChange()
        {
            On.EntityStates.Commando.DodgeState.OnEnter += (orig, self) =>
            {
                // orig runs first so the dodge state is fully entered before the buff is added.
                orig(self);
                // The buff is added only on the server, so it is granted once per roll rather than
                // by every client running the state.
                if (NetworkServer.active)
                {
                    // HiddenInvincibility lasts CommandoInvic seconds; the default gives half a
                    // second of immunity.
                    self.characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, CommandoInvic.Value);
                }
            };
        }

        public void NewCrocoChange()
        {
            On.EntityStates.Croco.ChainableLeap.DoImpactAuthority += (orig, self) =>
            {
                // This runs on the authority client, which sends the buff to the server.
                orig(self);
                // The buff index is passed to the authority call, and the duration comes from
                // AcridFrenzy on every impact.
                self.characterBody.AddTimedBuffAuthority(RoR2Content.Buffs.HiddenInvincibility.buffIndex, AcridFrenzy.Value);
            };
        }

        /// <summary>
        /// orig runs first, so the catalog is initialised before the SkillDef assets are edited.
        /// </summary>
        public void SkillChange(On.RoR2.Skills.SkillCatalog.orig_Init orig)
        {
            orig();
            if (HuntressAgile.Value){
                // Resources.Load returns null for a missing asset, and the Unity bool check then
                // skips the edit instead of throwing.
                SkillDef skillDef = Resources.Load<SkillDef>("skilldefs/huntressbody/huntressbodyglaive");
                if (skillDef)
                {
                    // Both flags must be cleared: one stops sprinting from cancelling the glaive,
                    // the other stops the glaive from ending the sprint.
                    skillDef.canceledFromSprinting = false;
                    skillDef.cancelSprintingOnActivation = false;
                }
            }
            if (RexBuffs)
            {
                SkillDef skillDef = Resources.Load<SkillDef>("skilldefs/treebotbody/treebotbodyaimmortarrain");
                if (skillDef)
                {
                    // Only the base recharge is replaced; cooldown reduction from items still
                    // applies on top of it.
                    skillDef.baseRechargeInterval = RexDrill.Value;
                }

                SkillDef skillDef2 = Resources.Load<SkillDef>("skilldefs/treebotbody/treebotbodysonicboom");
                if (skillDef2)
                {
                    skillDef2.baseMaxStock = RexDisperse.Value;
                }
            }

            if (Multbuffs)
            {
                SkillDef skillDef = Resources.Load<SkillDef>("skilldefs/toolbotbody/toolbotbodyfiregrenadelauncher");
                if (skillDef)
                {
                    skillDef.baseRechargeInterval = MultRecharge.Value;
                    // When false, firing no longer restarts the recharge timer, so reloading
                    // continues while stocks are spent.
                    skillDef.resetCooldownTimerOnUse = MultResetCoolDown.Value;
                }
            }

            if (AcridBuff) {
                SkillDef skillDef = Resources.Load<SkillDef>("skilldefs/crocobody/crocochainableleap");
                if (skillDef)
                {
                    // A fixed stock of three, not read from config.
                    skillDef.baseMaxStock = 3;
                }
            }
            if (CaptHealingBuff) {
                SkillDef skillDef = Resources.Load<SkillDef>("skilldefs/captainbody/callsupplydrophealing");
                if (skillDef)
                {
                    // Sets the healing beacon stock straight from the config entry, so the default
                    // 2 gives two charges.
                    skillDef.baseMaxStock = CaptainHealing.Value;
                }
            }

        }
        private void MineChange()
        {
            IL.EntityStates.Engi.Mine.Detonate.Explode += (il) =>
            {
                // The cursor searches the Explode IL for a dup followed by stloc 4; GotoNext
                // throws if that pattern is absent.
                var c = new ILCursor(il);
                c.GotoNext(x => x.MatchDup(),
                    x => x.MatchStloc(4));
                // The cursor sits before the dup, so moving it five instructions inserts the new
                // code at a fixed offset after the match.
                c.Index += 5;
                // Pushes the current EngiMine value as a float constant and multiplies the float
                // already on the stack by it; the constant is fixed when the hook is built, not
                // read on each explosion.
                c.Emit(OpCodes.Ldc_R4, EngiMine.Value);
                c.Emit(OpCodes.Mul);

            };

        }
    }
}
