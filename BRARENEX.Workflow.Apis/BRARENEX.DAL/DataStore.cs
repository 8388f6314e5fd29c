using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BRARENEX.DAL
{
    /// <summary>
    /// The panel's one store: records per type, kept in a JSON file and saved after every write.
    /// A record's id is its [Key] property, else its Id property; new records get the next id, and an id
    /// once given (kept per table under LastIds) is never given again.
    /// Reads hand out copies, so a caller changes a record only through Update.
    /// </summary>
    public static class DataStore
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, IList> Tables = new Dictionary<string, IList>();
        private static JObject _root = new JObject();
        private static string _dataFile;

        /// <summary>
        /// Opens the data file, or starts from the seed file when the data file does not exist.
        /// </summary>
        public static void Open(string dataFile, string seedFile)
        {
            lock (Sync)
            {
                _dataFile = dataFile;
                Tables.Clear();
                var source = File.Exists(dataFile) ? dataFile : seedFile;
                _root = JObject.Parse(File.ReadAllText(source));
                if (source != dataFile)
                {
                    Save();
                }
            }
        }

        public static List<T> All<T>()
        {
            lock (Sync)
            {
                return Table<T>().Select(Copy).ToList();
            }
        }

        public static List<T> Where<T>(Func<T, bool> predicate)
        {
            lock (Sync)
            {
                return Table<T>().Where(predicate).Select(Copy).ToList();
            }
        }

        public static T Find<T>(Func<T, bool> predicate) where T : class
        {
            return Where(predicate).FirstOrDefault();
        }

        public static T Find<T>(int id) where T : class
        {
            return Find<T>(r => KeyOf(r) == id);
        }

        /// <summary>
        /// Adds the record under the next id never given in its table, writes that id into the given record and returns it.
        /// </summary>
        public static T Insert<T>(T record)
        {
            lock (Sync)
            {
                var table = Table<T>();
                var key = KeyProperty(typeof(T));
                var lastIds = (JObject)(_root["LastIds"] ?? (_root["LastIds"] = new JObject()));
                var id = Math.Max((int?)lastIds[typeof(T).Name] ?? 0, table.Count == 0 ? 0 : table.Max(r => KeyOf(r))) + 1;
                lastIds[typeof(T).Name] = id;
                key.SetValue(record, id);
                table.Add(Copy(record));
                Save();
                return record;
            }
        }

        /// <summary>
        /// Replaces the record with the same id; false when there is none.
        /// </summary>
        public static bool Update<T>(T record)
        {
            lock (Sync)
            {
                var table = Table<T>();
                var index = table.FindIndex(r => KeyOf(r) == KeyOf(record));
                if (index < 0)
                {
                    return false;
                }
                table[index] = Copy(record);
                Save();
                return true;
            }
        }

        /// <summary>
        /// Removes the records that match and returns how many went.
        /// </summary>
        public static int Delete<T>(Func<T, bool> predicate)
        {
            lock (Sync)
            {
                var removed = Table<T>().RemoveAll(r => predicate(r));
                if (removed > 0)
                {
                    Save();
                }
                return removed;
            }
        }

        public static bool Delete<T>(int id)
        {
            return Delete<T>(r => KeyOf(r) == id) > 0;
        }

        private static List<T> Table<T>()
        {
            IList table;
            if (!Tables.TryGetValue(typeof(T).Name, out table))
            {
                var stored = _root[typeof(T).Name] as JArray;
                table = stored == null ? new List<T>() : stored.ToObject<List<T>>();
                Tables[typeof(T).Name] = table;
            }
            return (List<T>)table;
        }

        private static void Save()
        {
            foreach (var table in Tables)
            {
                _root[table.Key] = JArray.FromObject(table.Value);
            }
            File.WriteAllText(_dataFile, _root.ToString(Formatting.Indented));
        }

        private static PropertyInfo KeyProperty(Type type)
        {
            return type.GetProperties().FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute)))
                   ?? type.GetProperty("Id");
        }

        private static int KeyOf(object record)
        {
            return (int)KeyProperty(record.GetType()).GetValue(record);
        }

        private static T Copy<T>(T record)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(record));
        }
    }
}
