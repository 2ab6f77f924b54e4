using System;
using System.Collections.Generic;
using System.IO;
using Achievements;
using App.Core;
using BuildPostProcessors;
using Launcher;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J46 launcher pipe; J48: the obfuscation rules that a scene object holds are split when Unity wakes it.</summary>
    public class ToolsTests
    {
        [Fact]
        public void LauncherPipeLogsInAndItsCommandsTakeEffectInThePlayer()
        {
            var launcher = new LauncherPeer("-pluginmode 1 -game ski");
            foreach (string command in new[] { "SetFullscreen;1", "SetVisible;0", "SetMute;1", "Unknown;x", "AppQuit" }) launcher.Send(command);
            string player = Path.Combine(AppContext.BaseDirectory, "Player.dll");

            string output = launcher.Run("dotnet", "\"" + player + "\" --frames 500 --realtime", TimeSpan.FromSeconds(60));

            Assert.Contains("ResponseLine: OK;-pluginmode 1 -game ski", output);
            Assert.Contains("SetMute: 1", output);
            Assert.Contains("State.Get<SoundGroupManager>: created SoundGroupManager", output);
            Assert.Contains("command 'Unknown' failed", output);
            Assert.Contains("[Player] the game quit (Application.Quit)", output);
            Assert.Equal(new[] { "game: <GetParameters", "launcher: <OK;-pluginmode 1 -game ski",
                "launcher: >SetFullscreen;1", "game: >OK", "launcher: >SetVisible;0", "game: >OK", "launcher: >SetMute;1", "game: >OK",
                "launcher: >Unknown;x", "game: >ERROR", "launcher: >AppQuit", "game: >OK" }, launcher.Transcript);
        }

        [Fact]
        public void WithoutPipeArgumentsNoStubAndCommandsApplyOnlyWithTheirArgumentAndDebugMode()
        {
            Application.dataPath = Path.Combine(FindRoot(), "Assets");
            EngineLoop.Reset();
            EngineLoop.StartScene(typeof(RootNode));
            EngineLoop.RunFrame();
            Assert.Null(State.Get<StateWatchdog>().WatchdogStub);
            List<string> results;
            Assert.False(ServerCommand.Dispatch("SetMute", new List<string> { "1" }, out results));

            var commands = new ServerCommand[] { new SetMuteCommand(), new SetFullscreenCommand() };
            try
            {
                Assert.True(ServerCommand.Dispatch("SetMute", new List<string> { "1" }, out results));
                Assert.True(State.Get<SoundGroupManager>().IsMuted());
                Assert.True(ServerCommand.Dispatch("SetMute", new List<string>(), out results));
                Assert.True(State.Get<SoundGroupManager>().IsMuted());
                Assert.True(ServerCommand.Dispatch("SetMute", new List<string> { "0" }, out results));
                Assert.False(State.Get<SoundGroupManager>().IsMuted());

                Global.SetLoggingEnabled(true);
                Global.SetDebugEnabled(false);
                ServerCommand.Dispatch("SetFullscreen", new List<string> { "0" }, out results);
                Assert.True(Global.IsLoggingEnabled());
                Global.SetDebugEnabled(true);
                ServerCommand.Dispatch("SetFullscreen", new List<string> { "0" }, out results);
                Assert.False(Global.IsLoggingEnabled());
            }
            finally
            {
                foreach (ServerCommand command in commands) command.Unregister();
                Global.SetDebugEnabled(false);
            }
        }

        private static string FindRoot()
        {
            for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
                if (File.Exists(Path.Combine(dir, "Game.sln"))) return dir;
            throw new InvalidOperationException("Game.sln not found");
        }

        [Fact]
        public void ObfuscatorSkipsAreGroupedByTypeOnAwake()
        {
            var holder = new GameObject("rules");
            var rules = holder.AddComponent<ObfuscatorExplicitSkips>();
            Assert.Empty(rules.DicFields);

            rules.Fields = new List<string> { "Game.Player.score", "Game.Player.name", "noDot", "Game.Track.", "" };
            rules.Properties = new List<string> { "Ui.Menu.Title" };
            rules.Methods = new List<string>();
            rules.Awake();

            Assert.Equal(new[] { "score", "name" }, rules.DicFields["Game.Player"]);
            Assert.Single(rules.DicFields);
            Assert.Equal(new[] { "Title" }, rules.DicProperties["Ui.Menu"]);
            Assert.Empty(rules.DicMethods);
        }
    
        [Fact]
        public void ObfuscatorRuleMatchesByRegexThenWildcardThenNameAndNamesItsScope()
        {
            var rule = new ObfuscatorSkipFieldsAttribute { Wild = "m*" };
            Assert.Equal("m*", rule.GetPattern("score"));
            rule.RegEx = "Player\\..*";
            Assert.Equal("^Player\\..*", rule.GetPattern("score"));
            Assert.Equal("score", new ObfuscatorSkipNamespaceAttribute().GetPattern("score"));

            Assert.Equal("ObfuscatorSkipFields", rule.ToString());
            Assert.Equal(AccessLevel.all, rule.Scope);
            Assert.Equal("public", ObfuscatorAttribute.ScopeName(rule.Scope));
            Assert.Equal("private", ObfuscatorAttribute.ScopeName(AccessLevel.none));
            Assert.Equal("*", ObfuscatorAttribute.ScopeName(AccessLevel.any));
            Assert.Equal("Outer/Inner", ObfuscatorAttribute.NormalizeNestedName("Outer+Inner"));
        }
    }
}
