using System.Collections.Generic;
using BuildPostProcessors;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J48: the obfuscation rules that a scene object holds are split when Unity wakes it.</summary>
    public class ToolsTests
    {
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
    }
}
