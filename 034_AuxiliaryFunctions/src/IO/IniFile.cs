/*
 * Reads and writes single key values in one INI file through the Windows profile functions in
 * kernel32, taking the file path given to the constructor. Each call goes straight to the file,
 * and no values are cached in this class.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace AuxiliaryFunctions.IO
{
  public class IniFile
  {
    private string path;
    [DllImport("kernel32")]
    private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
    [DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

    public IniFile(string INIPath)
    {
      path = INIPath;
    }

    public void IniWriteValue(string Section, string Key, string Value)
    {
      WritePrivateProfileString(Section, Key, Value, path);
    }

    public string IniReadValue(string Section, string Key)
    {
      StringBuilder temp = new StringBuilder(255);
      // A missing key yields the empty default. The buffer holds 255 characters including the
      // terminating null, so longer values come back cut to 254 characters.
      GetPrivateProfileString(Section, Key, "", temp, 255, path);
      return temp.ToString();
    }
  }
}
