// Stand-in for the phone SDK's System.IO.IsolatedStorage.IsolatedStorageSettings: a dictionary kept in a file in .NET's own isolated store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The live dictionary is kept in memory; Save writes it to "__ApplicationSettings" in the
    /// application's user store, each value with its type (DataContractSerializer), so values of
    /// primitive types, strings, DateTime, enums and data-contract classes come back after a restart.
    /// A value that cannot be read back (its type gone) is dropped on load.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";

        static readonly object gate = new object();
        static IsolatedStorageSettings applicationSettings;

        /// <summary>
        /// Only the members below are offered, whereas the SDK class implements
        /// IDictionary&lt;string, object&gt; and also has Count, Values and Clear, which this stub
        /// lacks.
        /// </summary>
        readonly Dictionary<string, object> values;

        IsolatedStorageSettings(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (gate)
                {
                    if (applicationSettings == null)
                    {
                        applicationSettings = new IsolatedStorageSettings(Load());
                    }
                    return applicationSettings;
                }
            }
        }

        public object this[string key]
        {
            get
            {
                lock (values)
                {
                    return values[key];
                }
            }
            set
            {
                lock (values)
                {
                    values[key] = value;
                }
            }
        }

        public ICollection Keys
        {
            get
            {
                lock (values)
                {
                    return new List<string>(values.Keys);
                }
            }
        }

        public void Add(string key, object value)
        {
            lock (values)
            {
                values.Add(key, value);
            }
        }

        public bool Contains(string key)
        {
            lock (values)
            {
                return values.ContainsKey(key);
            }
        }

        public bool Remove(string key)
        {
            lock (values)
            {
                return values.Remove(key);
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object found;
            lock (values)
            {
                if (!values.TryGetValue(key, out found))
                {
                    value = default(T);
                    return false;
                }
            }
            value = (T)found;
            return true;
        }

        public void Save()
        {
            XElement root = new XElement("Settings");
            lock (values)
            {
                foreach (KeyValuePair<string, object> pair in values)
                {
                    XElement setting = new XElement("Setting", new XAttribute("Key", pair.Key));
                    if (pair.Value != null)
                    {
                        Type type = pair.Value.GetType();
                        setting.Add(new XAttribute("Type", type.AssemblyQualifiedName));
                        XDocument content = new XDocument();
                        using (XmlWriter writer = content.CreateWriter())
                        {
                            new DataContractSerializer(type).WriteObject(writer, pair.Value);
                        }
                        setting.Add(content.Root);
                    }
                    root.Add(setting);
                }
            }
            lock (gate)
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
                {
                    root.Save(stream);
                }
            }
        }

        /// <summary>Saves the application settings if the app has used them (the phone saves them when the app is deactivated or closed).</summary>
        internal static void SaveIfLoaded()
        {
            IsolatedStorageSettings settings;
            lock (gate)
            {
                settings = applicationSettings;
            }
            if (settings != null)
            {
                settings.Save();
            }
        }

        static Dictionary<string, object> Load()
        {
            Dictionary<string, object> loaded = new Dictionary<string, object>();
            XElement root;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return loaded;
                }
                try
                {
                    using (IsolatedStorageFileStream stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                    {
                        root = XElement.Load(stream);
                    }
                }
                catch (XmlException)
                {
                    return loaded;
                }
            }
            foreach (XElement setting in root.Elements("Setting"))
            {
                XAttribute key = setting.Attribute("Key");
                XAttribute typeName = setting.Attribute("Type");
                if (key == null)
                {
                    continue;
                }
                if (typeName == null)
                {
                    loaded[key.Value] = null;
                    continue;
                }
                try
                {
                    Type type = Type.GetType(typeName.Value, true);
                    XElement content = null;
                    foreach (XElement child in setting.Elements())
                    {
                        content = child;
                        break;
                    }
                    if (content == null)
                    {
                        continue;
                    }
                    using (XmlReader reader = content.CreateReader())
                    {
                        loaded[key.Value] = new DataContractSerializer(type).ReadObject(reader);
                    }
                }
                catch (Exception)
                {
                    // The value's type no longer loads or its form changed: the setting is dropped.
                }
            }
            return loaded;
        }
    }
}
