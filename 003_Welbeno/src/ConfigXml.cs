/*
 * Keeps key-value settings in an XML document whose root element is config, where each key is a
 * child element and its inner text holds the value. LoadFile builds an instance that reads the
 * main file, tries an optional backup file if that load fails, and otherwise starts from an empty
 * root held in memory. Typed getters parse the text from GetString and keep the result in a
 * per-type dictionary. Typed setters update their dictionary and then call SetString, which writes
 * the node and saves both files. The four lock objects are static, so they serialize access across
 * all instances, and typed methods take their own lock before the string lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Runtime.CompilerServices;

namespace Welbeno
{
    public class ConfigXml
    {
        /// <summary>
        /// Held for the instance's lifetime; every read and write goes through it, and changes
        /// reach disk only in Save.
        /// </summary>
        private XmlDocument _xmlDoc;
        /// <summary>
        /// Current process id, put in front of each log message as "ID&lt;pid&gt;:".
        /// </summary>
        private int _thisProcess;
        /// <summary>
        /// Name of the root element that keys are looked up under; lookups only find keys when it
        /// matches the root of the loaded or created document.
        /// </summary>
        private string _configIdPrefix = "config";
        public string PathConfig { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// Stays null when no backup name is given, which turns off both the backup load and the
        /// backup save.
        /// </summary>
        public string PathConfigBak { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        private string _folderPath;
        private string _fileName;
        /// <summary>
        /// Per-instance caches: once a key is read or written, its value comes from here and the
        /// XML is not consulted again. The caches are independent, so writing a key through one
        /// type does not refresh a value already cached under another type.
        /// </summary>
        private Dictionary<string, string> _stringsCache = new Dictionary<string, string>();
        private Dictionary<string, bool> _boolsCache = new Dictionary<string, bool>();
        private Dictionary<string, int> _intsCache = new Dictionary<string, int>();
        private Dictionary<string, decimal> _decimalsCache = new Dictionary<string, decimal>();
        /// <summary>
        /// Static, so one lock covers the matching cache of every instance.
        /// </summary>
        private readonly static object _locker_CachedStrings = new object();
        private readonly static object _locker_CachedIntegers = new object();
        private readonly static object _locker_CachedDecimals = new object();
        private readonly static object _locker_CachedBooleans = new object();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ConfigXml(string path, string fileName, string bakName)
        {
            _folderPath = path;
            _fileName = fileName;
            PathConfig = Path.Combine(_folderPath, _fileName);
            if (!string.IsNullOrWhiteSpace(bakName))
            {
                PathConfigBak = Path.Combine(_folderPath, bakName);
            }
            _thisProcess = Process.GetCurrentProcess().Id;

            // A missing main file starts an empty document without trying the backup; nothing is
            // written to disk until the first Save.
            if (File.Exists(PathConfig) == false)
            {
                CreateXmlDocument();
            }
            else
            {
                try
                {
                    _xmlDoc = new XmlDocument();
                    _xmlDoc.Load(PathConfig);
                }
                catch (Exception ex)
                {
                    LogHelper.Log.Error("ID" + _thisProcess + ": Error loading XML document. Attempting to use backup file if possible...", ex);
                    // On load failure the backup is used if one is named, exists and loads; in
                    // every other case the result is a fresh empty document.
                    if (!string.IsNullOrWhiteSpace(PathConfigBak))
                    {
                        if (File.Exists(PathConfigBak))
                        {
                            try
                            {
                                _xmlDoc = new XmlDocument();
                                _xmlDoc.Load(PathConfigBak);
                            }
                            catch (Exception exd)
                            {
                                LogHelper.Log.Error("ID" + _thisProcess + ": Backup file load error. Falling back to default...", exd);
                                CreateXmlDocument();
                            }
                        }
                        else
                        {
                            CreateXmlDocument();
                        }
                    }
                    else
                    {
                        CreateXmlDocument();
                    }
                }
            }


        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateXmlDocument()
        {
            _xmlDoc = new XmlDocument();
            // Root named config, matching _configIdPrefix, so keys added under it can be found by
            // GetXmlNode.
            XmlElement root = _xmlDoc.CreateElement("config");
            _xmlDoc.AppendChild(root);
            LogHelper.Log.Info("ID" + _thisProcess + ": Created the in-memory config file \"" + this._fileName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
            try
            {
                // Each save writes the whole in-memory document; errors are only logged, so
                // callers are not told that a save failed.
                _xmlDoc.Save(PathConfig);
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("ID" + _thisProcess + ": Error saving config file to ", ex);
            }
            // Now save backup copy
            if (!string.IsNullOrWhiteSpace(PathConfigBak))
            {
                try
                {
                    _xmlDoc.Save(PathConfigBak);
                }
                catch (Exception bakEx)
                {
                    LogHelper.Log.Fatal("ID" + _thisProcess + ": Error saving backup config file to ", bakEx);
                }
            }
        }

        /// <summary>
        /// Retrieves a string from the config file. Returns "" if not found.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string this[string key]
        {
            // Getting a missing key returns "", and setting null stores "", as GetString and
            // SetString do.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetString(key); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetString(key, value); }
        }

        /// <summary>
        /// Retrieves the raw XmlNode object if it exists.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public XmlNode GetXmlNode(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }
            // The key is joined into the XPath config/key and evaluated from the document node, so
            // it matches a direct child of the root unless the key itself holds further path
            // steps.
            return _xmlDoc.SelectSingleNode(_configIdPrefix + "/" + key);
        }

        /// <summary>
        /// Retrieves the raw XmlNode object if exists, or create if not.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>A XmlNode object.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public XmlNode GetOrCreateXmlNode(string key)
        {
            XmlNode node = GetXmlNode(key);
            if (node == null)
            {
                // A missing key gets a new empty element appended under the root; it exists only
                // in memory until Save runs.
                node = _xmlDoc.CreateElement(key);
                _xmlDoc.SelectSingleNode(_configIdPrefix).AppendChild(node);
            }
            return node;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public XmlElement CreateXmlNode(XmlNode node, string key)
        {
            // A null parent yields null and creates nothing; a new element is neither cached nor
            // saved here.
            if (node == null)
            {
                return null;
            }
            XmlElement newXmlElement = _xmlDoc.CreateElement(key);
            node.AppendChild(newXmlElement);
            return newXmlElement;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetString(string key, string _default = "")
        {
            lock (_locker_CachedStrings)
            {
                // Cache hits skip the XML, so edits made directly to nodes after the first read
                // are not seen.
                if (_stringsCache.ContainsKey(key))
                {
                    return _stringsCache[key];
                }
                else
                {
                    string content;
                    XmlNode node = GetXmlNode(key);
                    if (node == null)
                    {
                        content = null;
                    }
                    else
                    {
                        content = node.InnerText;
                    }
                    // Whitespace-only text counts as missing. The default is then cached under the
                    // key, so for a missing key the first caller's default is returned to every
                    // later caller, whatever default they pass.
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        _stringsCache.Add(key, _default);
                        return _default;
                    }
                    _stringsCache.Add(key, content);
                    return content;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetString(string key, string value)
        {
            lock (_locker_CachedStrings)
            {
                // Null is stored as "", which GetString then treats as missing and answers with
                // its default.
                if (value == null)
                {
                    value = "";
                }
                // A key not yet cached is always written, even if the file already holds the same
                // text, because only the cache is compared.
                if (!_stringsCache.ContainsKey(key))
                {
                    // Add
                    _stringsCache.Add(key, value);
                    GetOrCreateXmlNode(key).InnerText = value;
                }
                else
                {
                    // An unchanged value returns early, skipping both the file save and the log
                    // entry.
                    if (value == _stringsCache[key])
                    {
                        return;
                    }
                    // Set
                    _stringsCache[key] = value;
                    GetOrCreateXmlNode(key).InnerText = value;
                }
                // Every change saves the whole document to both files while the string lock is
                // held.
                Save();
                LogHelper.Log.Info("ID" + _thisProcess + ": Updated config value to <" + value + "> for key <" + key + ">");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetInt(string key, int _default = 0)
        {
            lock (_locker_CachedIntegers)
            {
                // The int lock is held while GetString takes the string lock; SetInt takes them in
                // the same order.
                if (!_intsCache.ContainsKey(key))
                {
                    int val;
                    // GetString is called without a default, so a missing key yields "", which
                    // fails to parse and gives _default; "42" gives 42, while "4.2" or "abc" give
                    // _default, and the result is cached either way.
                    if (!int.TryParse(GetString(key), out val))
                    {
                        val = _default;
                    }
                    _intsCache.Add(key, val);
                    return val;
                }
                return _intsCache[key];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetInt(string key, int value)
        {
            lock (_locker_CachedIntegers)
            {
                // The int cache is updated before SetString, so the next GetInt returns value
                // without parsing the text back.
                if (!_intsCache.ContainsKey(key))
                {
                    _intsCache.Add(key, value);
                }
                else
                {
                    if (_intsCache[key] == value)
                    {
                        return;
                    }
                    _intsCache[key] = value;
                }
                // ToString formats with the current culture, the same culture int.TryParse reads
                // with in GetInt.
                SetString(key, value.ToString() ?? "");
            }
        }

        /// <summary>
        /// Decimals parse with the current culture and no thousands separator, so a file written
        /// under one culture's decimal separator does not parse under another and falls back to
        /// the default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public decimal GetDecimal(string key, decimal _default = 0m)
        {
            lock (_locker_CachedDecimals)
            {
                if (!_decimalsCache.ContainsKey(key))
                {
                    decimal val;
                    // Example: under a culture whose decimal separator is '.', "2.50" parses to
                    // 2.50, but "1,250.5" fails because group separators are excluded, so _default
                    // is cached instead.
                    if (!decimal.TryParse(this.GetString(key, ""), NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out val))
                    {
                        val = _default;
                    }
                    _decimalsCache.Add(key, val);
                    return val;
                }
                return _decimalsCache[key];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDecimal(string key, decimal value)
        {
            lock (_locker_CachedDecimals)
            {
                if (_decimalsCache.ContainsKey(key))
                {
                    // Decimal equality ignores trailing zeros, so setting 1.00 while 1.0 is cached
                    // returns here and the stored text stays "1.0".
                    if (_decimalsCache[key] == value)
                    {
                        return;
                    }
                    _decimalsCache[key] = value;
                }
                else
                {
                    _decimalsCache.Add(key, value);
                }
                // Formatted with the current culture, which is the culture GetDecimal parses with.
                SetString(key, value.ToString() ?? "");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetBool(string key, bool _default = false)
        {
            lock (_locker_CachedBooleans)
            {
                if (_boolsCache.ContainsKey(key))
                {
                    return _boolsCache[key];
                }
                else
                {
                    // A blank or missing value gives _default; otherwise only the exact lower-case
                    // text "true" is true, so "True" or "1" read as false. GetString is called
                    // twice, and the second call is answered from the string cache.
                    if (string.IsNullOrWhiteSpace(GetString(key)))
                    {
                        _boolsCache.Add(key, _default);
                        return _default;
                    }
                    else if (GetString(key) == "true")
                    {
                        _boolsCache.Add(key, true);
                        return true;
                    }
                    else
                    {
                        _boolsCache.Add(key, false);
                        return false;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetBool(string key, bool value)
        {

            lock (_locker_CachedBooleans)
            {
                if (_boolsCache.ContainsKey(key))
                {
                    if (_boolsCache[key] == value)
                    {
                        return;
                    }
                    _boolsCache[key] = value;
                }
                else
                {
                    _boolsCache.Add(key, value);
                }
                // Writes the lower-case literals that GetBool compares against, so a stored value
                // reads back unchanged.
                SetString(key, value ? "true" : "false");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ConfigXml LoadFile(string path, string fileName, string bakName = null)
        {
            // The only way to get an instance, since the constructor is private; the file is read
            // once here and never reloaded.
            return new ConfigXml(path, fileName, bakName);
        }
    }
}
