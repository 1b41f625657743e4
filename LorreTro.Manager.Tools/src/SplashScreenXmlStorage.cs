/*
 * Keeps two splash-screen strings, Percents and Interval, as child elements of a small XML file in
 * the roaming application data folder. Reads fall back to a default when the file or element is
 * missing or loading fails. Writes load the file or start a new root, add the element if it is
 * absent, and save the whole document.
 */
using System.IO;
using System.Xml;
using LorreTro.Helpers.Storage;

namespace LorreTro.Manager.Tools
{
  internal static class SplashScreenXmlStorage
  {
    private const string DefaultPercents = "";
    /// <summary>
    /// Returned by Interval until a value is stored.
    /// </summary>
    private const string DefaultIncrement = ".015";

    public static string Percents
    {
      get { return GetValue("Percents", DefaultPercents); }
      set { SetValue("Percents", value); }
    }

    public static string Interval
    {
      get { return GetValue("Interval", DefaultIncrement); }
      set { SetValue("Interval", value); }
    }

    private static string StoragePath
    {
      get
      {
        return Path.Combine(ApplicationData.RoamingFolderPath, SplashScreen.StoredFileName);
      }
    }

    /// <summary>
    /// An element that exists but is empty returns "", not the default, because InnerText is then
    /// empty rather than null.
    /// </summary>
    private static string GetValue(string name, string defaultValue)
    {
      if (!File.Exists(StoragePath))
        return defaultValue;
      try
      {
        var document = new XmlDocument();
        // With no resolver, external DTDs and entities referenced by the file are not fetched
        // while loading.
        document.XmlResolver = null;

        document.Load(StoragePath);
        var element = document.DocumentElement.SelectSingleNode(name) as XmlElement;
        string result = element != null ? element.InnerText : null;
        return result ?? defaultValue;
      }
      catch
      {
        return defaultValue;
      }
    }

    /// <summary>
    /// Unlike GetValue, this catches nothing, so a file that fails to load or save throws to the
    /// caller. The name is used as an XPath expression that selects a child of the root.
    /// </summary>
    public static void SetValue(string name, string stringValue)
    {
      var document = new XmlDocument();
      document.XmlResolver = null;
      XmlElement rootNode;

      if (!File.Exists(StoragePath))
      {
        rootNode = document.CreateElement("root");
        document.AppendChild(rootNode);
      }
      else
      {
        document.Load(StoragePath);
        rootNode = document.DocumentElement;
      }

      if(document.DocumentElement != null)
      {
        var node = document.DocumentElement.SelectSingleNode(name) as XmlElement;
        if (node == null)
        {
          node = document.CreateElement(name);
          if(rootNode != null)
            rootNode.AppendChild(node);
        }

        node.InnerText = stringValue;
      }

      document.Save(StoragePath);
    }
  }
}
