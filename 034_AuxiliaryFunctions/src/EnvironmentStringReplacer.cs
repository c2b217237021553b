/*
 * Expands %name% tokens in text. Registered getters are looked up first, by lowercased name, and
 * environment variables second if enabled. Tokens with no value are left untouched.
 * GetAllReplacements finds the distinct token names, GetKnownReplacements and
 * GetUnknownReplacements split them by whether Lookup returns a value, and Replace substitutes the
 * known ones.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AuxiliaryFunctions
{
  public class EnvironmentStringReplacer : IEnvironmentStringReplacer
  {
    #region Member Variables
    private bool m_UseEnvironments;
    /// <summary>
    /// Keys are always lowercased on registration and lookup, so registered names match regardless
    /// of case.
    /// </summary>
    private Dictionary<string, Func<string>> m_Replacements = new Dictionary<string, Func<string>>();
    #endregion
    #region Constructors / Destructors
    public EnvironmentStringReplacer(bool useEnvironments = true)
    {
      m_UseEnvironments = useEnvironments;
    }
    #endregion

    #region Class Methods
    public string Replace(string input)
    {
      foreach (var known in GetKnownReplacements(input))
      {
        var pattern = "%"+Regex.Escape(known)+"%";
        // Doubling "$" keeps replacement values literal in Regex.Replace; IgnoreCase replaces
        // %Home% and %HOME% in the same pass.
        input = Regex.Replace(input, pattern, Lookup(known)?.Replace("$", "$$"), RegexOptions.IgnoreCase);
      }
      return input;
    }

    public void RegisterReplacement(string name, Func<String> getter)
    {
      name = name.ToLower();
      // Removing first lets a new registration overwrite an existing one instead of throwing.
      m_Replacements.Remove(name);
      m_Replacements.Add(name, getter);
    }

    public void RegisterReplacement(string name, string text)
    {
      name = name.ToLower();
      m_Replacements.Remove(name);
      m_Replacements.Add(name, () => text);
    }

    public bool UnregisterReplacement(string name)
    {
      return m_Replacements.Remove(name.ToLower());
    }

    public IEnumerable<string> GetUnknownReplacements(string input)
    {
      foreach (var name in GetAllReplacements(input))
      {
        var result = Lookup(name);
        if (result == null)
          yield return name;
      }
    }

    public IEnumerable<string> GetKnownReplacements(string input)
    {
      foreach (var name in GetAllReplacements(input))
      {
        var result = Lookup(name);
        if (result != null)
          yield return name;
      }
    }

    public IEnumerable<string> GetAllReplacements(string input)
    {
      var replacements = new HashSet<string>();
      // Lazy match of non-whitespace between percent signs: "%a% %b%" yields a and b, while
      // "%a%b%" yields only a.
      Regex r = new Regex(@"%(\S+?)%");
      foreach (var match in r.Matches(input))
      {
        var name = ((Match)match).Groups[1].Value;
        replacements.Add(name);
      }
      // The set drops repeated names, though names that differ only in case stay separate.
      return replacements;
    }

    public Dictionary<string,string> GetReplacementTable(string input)
    {
      var dict = new Dictionary<string, string>();
      foreach (var token in GetKnownReplacements(input))
      {
        dict.Add(token, Lookup(token));
      }
      return dict;
    }

    private string Lookup(string name)
    {
      if (m_Replacements.TryGetValue(name.ToLower(), out var getter))
      {
        // The getter runs on each lookup, so values are read at replacement time; Replace calls
        // Lookup twice per known token.
        return getter.Invoke();
      }
      if (m_UseEnvironments)
      {
        // Null from here means unknown, both when no variable exists and when environment lookup
        // is disabled.
        return Environment.GetEnvironmentVariable(name);
      }
      return null;
    }
    #endregion
  }
}
