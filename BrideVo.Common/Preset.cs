/*
 * Loads the preset groups from a user's Preset.xml into a case-insensitive map from group id to
 * display name, and answers lookups against it. The constructor reads the file from the
 * configuration's data directory once; GlobalConfig.InitConfig then walks the ids to register each
 * preset's script database.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

namespace BrideVo.Common
{
    /// <summary>
    /// 讀取預設檔
    /// </summary>
    public class Preset : DictionaryTemp<string, string>
    {
        internal Preset(GlobalConfig config)
            : base(StringComparer.OrdinalIgnoreCase)
        {
            // A null UserDataDir (level None) would give "\Preset.xml"; GlobalConfig only builds a
            // Preset when both ids, or the preset name, are present.
            LoadXml(string.Format("{0}\\Preset.xml", config.UserDataDir)); 
        }
        /// <summary>
        /// The file must have an XSPreset root element; its Group children supply the ID and Name
        /// attributes. Setting XmlResolver to null stops the document from loading any external
        /// resources.
        /// </summary>
        private void LoadXml(string strPresetPath)
        {
            // 初始化
            Clear();

            // 讀取Preset
            using (StreamReader srr = new StreamReader(strPresetPath, Encoding.GetEncoding(950)))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(srr.ReadToEnd());
                XmlElement xmlGroups = (XmlElement)xmlDoc.SelectSingleNode("/XSPreset");
                XmlNodeList xmlNodelist = xmlGroups.SelectNodes("Group");
                foreach (XmlElement eleGroup in xmlNodelist)
                {
                    // GetAttribute returns an empty string for a missing attribute, so a group
                    // without an ID is stored under the empty key.
                    string strID = eleGroup.GetAttribute("ID");
                    string strName = eleGroup.GetAttribute("Name");
                    Add(strID, strName);
                }
                // End of using (StreamReader srr = new StreamReader(strPresetPath, Encoding.GetEncoding(950)))
            }
        }
        /// <summary>
        /// Duplicate ids are ignored and the first name wins, unlike a plain dictionary Add, which
        /// throws.
        /// </summary>
        public override void Add(string key, string value)
        {
            if (ContainsKey(key))
                return;
            base.Add(key, value);
        }
        /// <summary>
        /// Returns the id as it is spelled in the file: with "Abc" stored, ParseToID("ABC") returns
        /// "Abc". An unknown key gives null, the key of the default pair.
        /// </summary>
        public string ParseToID(string sKey)
        {
            return this.FirstOrDefault(pair => pair.Key.Equals(sKey, StringComparison.OrdinalIgnoreCase)).Key;
        }
        public string ParseToName(string sKey)
        {
            if (ContainsKey(sKey))
                return this[sKey];
            else
                return null;
        }
        public bool IsPreset(string ID)
        {
            return ContainsKey(ID);
        }
        /// <summary>
        /// An empty name gives None, a known preset id gives Preset, and any other name is treated
        /// as a User.
        /// </summary>
        public GlobalConfig.USERLEVEL GetUserLevel(string user_name)
        {
            if (string.IsNullOrEmpty(user_name))
                return GlobalConfig.USERLEVEL.None;

            if (IsPreset(user_name))
                return GlobalConfig.USERLEVEL.Preset;

            return GlobalConfig.USERLEVEL.User;
        }
        /// <summary>
        /// Returns a new list on each read, so callers may change it without affecting the map.
        /// </summary>
        public List<string> GetIDList
        {
            get
            {
                var kRtn = new List<string>();
                foreach (var item in this.Keys)
                {
                    kRtn.Add(item);
                }
                return kRtn;
            }

        }
    }
}
