/*
 * Splits configured "container.member" strings into lookup maps. On Awake, also in edit mode, the
 * Fields, Properties and Methods lists are each split at the last dot into a key (everything
 * before it) and a member name. For example, "Game.Player.health" files "health" under
 * "Game.Player". Entries with no dot, or with nothing before or after the last dot, are skipped,
 * and duplicate entries are added again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BuildPostProcessors
{
  [ExecuteInEditMode]
  public class ObfuscatorExplicitSkips : MonoBehaviour
  {
    public void Awake()
    {
      this.SeparateStrings();
    }

    internal void SeparateStrings()
    {
      // Fresh dictionaries on every call, so a rerun reflects the current lists instead of adding
      // to old results.
      this.DicFields = new Dictionary<string, List<string>>();
      this.DicProperties = new Dictionary<string, List<string>>();
      this.DicMethods = new Dictionary<string, List<string>>();
      this.SeparateStrings(this.Fields, this.DicFields);
      this.SeparateStrings(this.Properties, this.DicProperties);
      this.SeparateStrings(this.Methods, this.DicMethods);
    }

    void SeparateStrings(List<string> lst, Dictionary<string, List<string>> dic)
    {
      foreach (var item in lst.Where(i => !string.IsNullOrEmpty(i)))
      {
        int idx = item.LastIndexOf('.');
        if (idx < 0)
          continue;
        string k0 = item.Substring(0, idx);
        string v0 = item.Substring(idx + 1);
        if (string.IsNullOrEmpty(k0) || string.IsNullOrEmpty(v0))
          continue;

        if (!dic.ContainsKey(k0))
          dic[k0] = new List<string>();

        dic[k0].Add(v0);
      }
    }

    public string InAssembly;
    public List<string> Namespaces;
    public List<string> Types;
    public List<string> Fields;
    public List<string> Properties;
    public List<string> Methods;

    /// <summary>
    /// Null until SeparateStrings runs; Awake calls it when the component loads.
    /// </summary>
    internal Dictionary<string, List<string>> DicFields;
    internal Dictionary<string, List<string>> DicProperties;
    internal Dictionary<string, List<string>> DicMethods;
  }
}
