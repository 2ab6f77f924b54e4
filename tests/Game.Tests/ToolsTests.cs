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
