// Stand-in for Smart Localization: the LanguageManager reads the game's language file, a .resx that
// ships in src/Resources/Localization, and gives each key's text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SmartLocalization
{
  public class LanguageManager
  {
    static LanguageManager instance;
    readonly Dictionary<string, string> texts;

    LanguageManager()
    {
      string path = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", "Language.en.resx");
      texts = XDocument.Load(path).Root.Elements("data").ToDictionary(data => (string)data.Attribute("name"), data => (string)data.Element("value"));
    }

    public static LanguageManager Instance { get { return instance ?? (instance = new LanguageManager()); } }

    /// <summary>The text of the key, or null when the language has none.</summary>
    public string GetTextValue(string key)
    {
      string text;
      return texts.TryGetValue(key, out text) ? text : null;
    }
  }
}
