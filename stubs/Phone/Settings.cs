// Stand-in for the phone's IsolatedStorageSettings: the app's settings, kept in the isolated store
// file "__ApplicationSettings" (JSON: each key with its value's type and value) and written on Save().
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : IEnumerable<KeyValuePair<string, object>>
    {
        const string FileName = "__ApplicationSettings";
        static readonly IsolatedStorageSettings applicationSettings = new IsolatedStorageSettings();
        Dictionary<string, object> values;
        int loadedGeneration = -1;

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings; }
        }

        Dictionary<string, object> Values
        {
            get
            {
                if (loadedGeneration != Microsoft.Phone.Emulator.Generation)
                {
                    loadedGeneration = Microsoft.Phone.Emulator.Generation;
                    values = new Dictionary<string, object>();
                    string saved = Microsoft.Phone.Emulator.ReadFile(FileName);
                    foreach (JObject entry in saved == null ? new JArray() : JArray.Parse(saved))
                    {
                        Type type = Type.GetType((string)entry["Type"]);
                        values[(string)entry["Key"]] = type == null ? null : entry["Value"].ToObject(type);
                    }
                }
                return values;
            }
        }

        public object this[string key]
        {
            get { return Values[key]; }
            set { Values[key] = value; }
        }

        public int Count
        {
            get { return Values.Count; }
        }

        public bool Contains(string key)
        {
            return Values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return Values.Remove(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (Values.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Settings reach the file only through this call here, unlike the phone, whose
        /// IsolatedStorageSettings also saves them when the app closes.
        /// </summary>
        public void Save()
        {
            JArray entries = new JArray();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                entries.Add(new JObject(new JProperty("Key", pair.Key),
                    new JProperty("Type", pair.Value == null ? null : pair.Value.GetType().AssemblyQualifiedName),
                    new JProperty("Value", pair.Value == null ? null : JToken.FromObject(pair.Value))));
            }
            Microsoft.Phone.Emulator.WriteFile(FileName, entries.ToString(Formatting.None));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
