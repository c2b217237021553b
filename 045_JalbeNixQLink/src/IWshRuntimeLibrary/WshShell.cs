using System;
using System.Reflection;

namespace IWshRuntimeLibrary
{
  /// <summary>
  /// The Windows Script Host shell object, created late-bound through its ProgID "WScript.Shell".
  /// Only CreateShortcut is used; the returned object is cast to <see cref="IWshShortcut"/>. Windows
  /// only: elsewhere the ProgID is unknown and the constructor throws.
  /// </summary>
  public class WshShell
  {
    private readonly object m_Shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));

    public object CreateShortcut(string pathLink)
    {
      return m_Shell.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, m_Shell, new object[] { pathLink });
    }
  }
}
