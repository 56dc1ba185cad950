/*
 * Runs the built host program under mono as a separate process and checks what it prints and the
 * settings file it leaves. Three runs are made once, by the static initializers in order, and
 * shared by the tests: Defaults with no settings file, Edited with every setting changed, and Off
 * with a few changes turned off and one value that cannot be parsed. Each run gets a new temporary
 * folder as its working directory, so the relative settings path resolves inside it. One test
 * instead runs the host twice in a folder of its own, to see the file written by the first start
 * read by the second.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Each scenario starts the host program with the plugin in a folder of its own, as a user would.
    public class HostTests
    {
        /// <summary>
        /// Relative to the host's working directory; ConfigFile builds the same path from the
        /// plugin's GUID, so this name must match that GUID or the file written here is never read.
        /// </summary>
        private const string Settings = "BepInEx/config/com.Dradetix.SmallSurvivorTweaks.cfg";
        /// <summary>
        /// With no file, every Bind keeps its default and the whole settings file is written out.
        /// </summary>
        private static readonly string Defaults = Run(null, NewFolder());
        /// <summary>
        /// Keys are read as section plus key, so they must sit under this section header; for
        /// example, the mine's base 3 times the body's damage of 12 times EngiMine 2 gives the 72
        /// that EngineerMineBlastIsScaled expects.
        /// </summary>
        private static readonly string Edited = Run("[SmallSurvivorTweaks]\nHuntressAgile = false\nRexDrill = 3\nRexDisperse = 4\nMultRecharge = 3\nMultResetCoolDown = true\n"
            + "CaptainHealing = 3\nCommandoInvic = 1.25\nAcridFrenzy = 2\nLoaderPylon = 0.5\nRexHarvest = 5\nEngiMine = 2", NewFolder());
        /// <summary>
        /// Only these three keys are set and the rest keep their defaults; "abc" cannot be
        /// converted to float, so CommandoInvic falls back to its default.
        /// </summary>
        private static readonly string Off = Run("[SmallSurvivorTweaks]\nAcridFrenzy = 0\nCaptainHealing = 1\nCommandoInvic = abc", NewFolder());

        /// <summary>
        /// A random name gives an empty folder, so no settings file is left over from an earlier
        /// run.
        /// </summary>
        private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private static string Run(string settings, string folder)
        {
            // The file must exist before the host starts, because ConfigFile reads it only once,
            // when the plugin is constructed.
            if (settings != null)
            {
                Directory.CreateDirectory(Path.Combine(folder, "BepInEx/config"));
                File.WriteAllText(Path.Combine(folder, Settings), settings);
            }
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // The plugin's path is the host's only argument, and Main loads each argument as a
            // plugin; output can be redirected only with UseShellExecute off.
            var start = new ProcessStartInfo("mono", $"{bin}/Stubs.exe {bin}/SmallSurivivorTweaks.dll") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
            // ReadToEnd returns only when the host closes its output, so the text covers the whole
            // run.
            return Process.Start(start).StandardOutput.ReadToEnd();
        }

        [Fact]
        public void SettingsFileIsWrittenAndReadAtTheNextStartAndAnUnparsableValueKeepsItsDefault()
        {
            string folder = NewFolder();
            // The log prints "[Level:Name] text", so this line shows that the plugin was created
            // and its Awake ran.
            Assert.Contains("[Message:Small Survivor Tweaks] Execute Order 69\n", Run(null, folder));
            string file = File.ReadAllText(Path.Combine(folder, Settings));
            // Each bound setting writes one "key = value" line, and 11 settings are bound.
            Assert.Equal(11, Regex.Matches(file, " = ").Count);
            Assert.Contains("## Base Stock of Captain's Healing Beacon. In Vanilla this is 1.\nCaptainHealing = 2\n", file);
            // The first start wrote "RexDrill = 4.5". Changing it to 3 and starting again in the
            // same folder shows that the value is read back.
            Assert.Contains("drill baseRechargeInterval: 3\n", Run(file.Replace("RexDrill = 4.5", "RexDrill = 3"), folder));
            // float's type name is Single, which is the name the warning prints.
            Assert.Contains("[Warning:Small Survivor Tweaks] CommandoInvic = abc is not a Single", Off);
            // The roll still gets its default 0.5 s after the bad value.
            Assert.Contains("roll buffs as server: HiddenInvincibility for 0.5 s\n", Off);
        }

        [Fact]
        public void SkillAssetsTakeTheSettings()
        {
            // The glaive's base flags are true, so the default settings turn both off.
            Assert.Contains("glaive canceledFromSprinting: False\nglaive cancelSprintingOnActivation: False\n", Defaults);
            Assert.Contains("drill baseRechargeInterval: 3\ndisperse baseMaxStock: 4\nscrap launcher baseRechargeInterval: 3\n"
                + "scrap launcher resetCooldownTimerOnUse: True\nleap baseMaxStock: 1\nhealing beacon baseMaxStock: 3\n", Edited);
        }

        [Fact]
        public void HuntressAgileOffLeavesTheGlaiveAndItsTexts()
        {
            Assert.Contains("glaive canceledFromSprinting: True\nglaive cancelSprintingOnActivation: True\n", Edited);
            // GetString gives the token back when no text was added, so an echoed token means the
            // plugin left that text alone.
            Assert.Contains("HUNTRESS_SECONDARY_DESCRIPTION: HUNTRESS_SECONDARY_DESCRIPTION\nHUNTRESS_DESCRIPTION: HUNTRESS_DESCRIPTION\n", Edited);
        }

        [Fact]
        public void CommandoRollGivesInvincibility() => Assert.Contains("roll buffs as server: HiddenInvincibility for 1.25 s\n", Edited);

        [Fact]
        public void AcridLeapLandingGivesInvincibility() => Assert.Contains("leap landing buffs as server: HiddenInvincibility for 2 s\n", Edited);

        /// <summary>
        /// Both runs use the same states and differ only in NetworkServer.active.
        /// </summary>
        [Fact]
        public void ClientLeapLandingGivesInvincibility() => Assert.Contains("roll buffs as client: none\nleap landing buffs as client: HiddenInvincibility for 0.5 s\n", Defaults);

        [Fact]
        public void LoaderPylonTakesItsScale() => Assert.Contains("pylon damageCoefficient: 0.5\n", Edited);

        [Fact]
        public void RexFruitSeedTakesItsScale() => Assert.Contains("fruit seed damageCoefficient: 5\n", Edited);

        [Fact]
        public void EngineerMineBlastIsScaled() => Assert.Contains("mine blast damage: 72\n", Edited);

        [Fact]
        public void TextsCarryTheSettings()
        {
            Assert.Contains("HUNTRESS_SECONDARY_DESCRIPTION: <style=cIsUtility>Agile</style>.", Defaults);
            Assert.Contains("invincible</style> for 1.25 seconds\n", Edited);
            Assert.Contains("<style=cIsDamage>600% damage</style>, or <style=cIsDamage>1800% damage</style>", Edited);
            Assert.Contains("enemies for <style=cIsDamage>50% damage</style>", Edited);
            Assert.Contains("CROCO_UTILITY_ALT1_DESCRIPTION: <style=cIsDamage>Stunning</style>", Edited);
            Assert.Contains("deals <style=cIsDamage>500% damage</style>", Edited);
            Assert.Contains("Base stock of <style=cIsUtility>3</style>.\n", Edited);
        }

        [Fact]
        public void TextsStayWhenTheirChangeIsOff()
        {
            // Off sets AcridFrenzy to 0 and CaptainHealing to 1, and with those values both
            // descriptions stay as bare tokens.
            Assert.Contains("CROCO_UTILITY_ALT1_DESCRIPTION: CROCO_UTILITY_ALT1_DESCRIPTION\n", Off);
            Assert.Contains("CAPTAIN_SUPPLY_HEAL_DESCRIPTION: CAPTAIN_SUPPLY_HEAL_DESCRIPTION\n", Off);
        }
    }
}
