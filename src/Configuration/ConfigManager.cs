/*
 * Keeps configuration values in an in-memory XML document shaped Config/Section/Property, which is
 * loaded from disk at construction and written back only by SaveConfig. GetValue and SetValue both
 * walk that three-level path and create any missing element on the way, so even a read adds empty
 * elements that a later save persists. Section and property names have their spaces removed and
 * are then used both as XPath steps and as element names. The Int32 accessors go through the
 * string ones.
 */
using System;
using System.IO;
using System.Xml;

using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager.Configuration
{
	/// <summary>
	/// Stores configuration values in an XML file.
	/// </summary>
	public class ConfigManager : IConfigManager
	{
	    string _filePath;
        XmlDocument _doc = new XmlDocument();

		public ConfigManager(IApplication app, string configFileName)
		{
			// The folder string is joined directly to the name, so it must already end with a
			// separator; for example "cfg\" and "Viewer" give "cfg\Viewer.config".
			_filePath = app.ConfigFolder + configFileName + ".config";
            // With no resolver, loading does not fetch DTDs or other external resources that the
            // file refers to.
            _doc.XmlResolver = null;
            // When the file does not exist the document stays empty, and the Config root is
            // created on first access.
            if (File.Exists(_filePath))
            {
                _doc.Load(_filePath);
            }
        }

        #region IConfigManager
        
        public string GetValue(string sectionName, string propertyName, string defaultValue)
        {
            // Spaces are removed because the names become element names and XPath steps, for
            // example "Main Window" becomes "MainWindow".
            sectionName = sectionName.Replace(" ", "");
            propertyName = propertyName.Replace(" ", "");

            XmlElement configNode = _doc.SelectSingleNode("Config") as XmlElement;
            if (null == configNode)
            {
                configNode = _doc.CreateElement("Config");
                _doc.AppendChild(configNode);
            }

            XmlElement sectionNode = configNode.SelectSingleNode(sectionName) as XmlElement;
            if (null == sectionNode)
            {
                sectionNode = _doc.CreateElement(sectionName);
                configNode.AppendChild(sectionNode);
            }

            XmlElement propertyNode = sectionNode.SelectSingleNode(propertyName) as XmlElement;
            if (null == propertyNode)
            {
                propertyNode = _doc.CreateElement(propertyName);
                sectionNode.AppendChild(propertyNode);
            }

            // A missing, empty or whitespace-only value gives the default; any other text is
            // returned untrimmed.
            if (propertyNode.InnerText.Trim().Length == 0)
            {
                return defaultValue;
            }

            return propertyNode.InnerText;	
        }

        public int GetInt32Value(string sectionName, string propertyName, int defaultValue)
        {
            // The default is passed as text, so a missing value comes back as the same number when
            // it is converted.
            string value = GetValue(sectionName, propertyName, defaultValue.ToString());

            try
            {
                // A value that is not a number, or too large for Int32, gives the default.
                return Convert.ToInt32(value);
            }
            catch (System.FormatException)
            {
                return defaultValue;
            }
            catch (System.OverflowException)
            {
                return defaultValue;
            }
        }

        public void SetValue(string sectionName, string propertyName, string value)
        {
            sectionName = sectionName.Replace(" ", "");
            propertyName = propertyName.Replace(" ", "");

            XmlElement configNode = _doc.SelectSingleNode("Config") as XmlElement;
            if (null == configNode)
            {
                configNode = _doc.CreateElement("Config");
                _doc.AppendChild(configNode);
            }

            XmlElement sectionNode = null;
            // An XPath error from the name is treated like a missing section, and the code goes on
            // to create the element.
            try
            {
                sectionNode = configNode.SelectSingleNode(sectionName) as XmlElement;
            }
            catch(System.Xml.XPath.XPathException)
            {
            }
            if (null == sectionNode)
            {
                sectionNode = _doc.CreateElement(sectionName);
                configNode.AppendChild(sectionNode);
            }

            XmlElement propertyNode = null;
            try
            {
                propertyNode = sectionNode.SelectSingleNode(propertyName) as XmlElement;
            }
            catch(System.Xml.XPath.XPathException)
            {
            }
            if (null == propertyNode)
            {
                propertyNode = _doc.CreateElement(propertyName);
                sectionNode.AppendChild(propertyNode);
            }

            // This changes only the in-memory document; nothing reaches disk until SaveConfig.
            propertyNode.InnerText = value;
        }

        public void SetInt32Value(string sectionName, string propertyName, int value)
        {
            SetValue(sectionName, propertyName, value.ToString());
        }

        public void SaveConfig()
        {
            // Writes the whole document to the file, replacing its previous contents.
            _doc.Save(_filePath);
        }
        #endregion
    }
}
