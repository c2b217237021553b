/*
 * Declares a replacement service in which names map to fixed text or to a getter and can be
 * unregistered. Input strings can be rewritten, or inspected for all, known and unknown
 * replacement names or for a name-to-value table.
 */
using System.Collections.Generic;

namespace AuxiliaryFunctions {
    public interface IEnvironmentStringReplacer {
        IEnumerable<string> GetAllReplacements(string input);
        IEnumerable<string> GetKnownReplacements(string input);
        Dictionary<string, string> GetReplacementTable(string input);
        IEnumerable<string> GetUnknownReplacements(string input);
        void RegisterReplacement(string name, System.Func<string> getter);
        void RegisterReplacement(string name, string text);
        string Replace(string input);
        bool UnregisterReplacement(string name);
    }
}
