// Stand-in for the phone's System.IO.IsolatedStorage.IsolatedStorageSettings, compiled only where the data
// layer runs off the phone (tests/). Values are kept in memory; Save writes them with DataContractSerializer
// to a file in the user's isolated storage, and first use reads that file back.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string fileName = "ApplicationSettings.xml";
        private static IsolatedStorageSettings applicationSettings;
        private Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    applicationSettings.Load();
                }
                return applicationSettings;
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        /// <summary>
        /// The first line names the types of the stored values, so that the serializer knows them
        /// again when the file is read back.
        /// </summary>
        public void Save()
        {
            List<Type> types = values.Values.Where(v => v != null).Select(v => v.GetType()).Distinct().ToList();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(fileName)))
            {
                writer.WriteLine(string.Join("|", types.Select(t => t.AssemblyQualifiedName)));
                writer.Flush();
                new DataContractSerializer(typeof(Dictionary<string, object>), types).WriteObject(writer.BaseStream, values);
            }
        }

        private void Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (!store.FileExists(fileName))
                    return;
                string text;
                using (StreamReader reader = new StreamReader(store.OpenFile(fileName, FileMode.Open)))
                {
                    text = reader.ReadToEnd();
                }
                int lineEnd = text.IndexOf('\n');
                List<Type> types = text.Substring(0, lineEnd).Trim().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(name => Type.GetType(name, true)).ToList();
                using (XmlReader xml = XmlReader.Create(new StringReader(text.Substring(lineEnd + 1))))
                {
                    values = (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>), types).ReadObject(xml);
                }
            }
        }
    }
}
