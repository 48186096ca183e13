/*
 * Base class for objects kept as JSON files, with their fields written directly by
 * Newtonsoft.Json. Load reads the file at the given path with its extension changed to json. When
 * no object comes back, Load creates a new instance and raises the verify callback with version 0.
 * Otherwise it raises the callback with the version stored in the file, so the callback can fill
 * in defaults or upgrade old data. Save stamps the current version before writing. Read and write
 * errors are logged and not rethrown, and a file that fails to parse is deleted.
 */
#nullable enable
using Newtonsoft.Json;
using System;
using System.IO;

namespace drabetia.share.utils
{
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public abstract class CSerialize
    {
        #region atributes
        /// <summary>
        /// Marked NonSerialized so the callback, which each Load sets again, is not written into
        /// the JSON.
        /// </summary>
        [NonSerialized]
        private Action<CSerialize, int>? onVerify;
        public int version;
        public const string FileExtensionJson = "json";
        public const string FileExtensionBinaryFormatter = "bin";

        #endregion atributes

        #region abstract
        public abstract int versionCurrent();

        #endregion abstract

        /// <summary>
        /// Load obj from file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pathFileName"></param>
        /// <param name="onVerify"></param>
        /// <returns></returns>
        public static T Load<T>(string pathFileName, Action<CSerialize, int> onVerify) where T : CSerialize, new()
        {
            // Only the Serializable attribute is checked here; the message names both attributes
            // the type is expected to carry.
            if (!typeof(T).IsSerializable)
                throw new NotImplementedException("Missing [Serializable] [JsonObject(MemberSerialization.Fields)]");
            T? obj = LoadObject<T>(pathFileName, typeof(T).FullName!);
            if (obj == null)
            {
                obj = new T();
                obj.OnVerify = onVerify;
                obj.InitDefaults(obj);
            }
            else
            {
                obj.OnVerify = onVerify;
                obj.Verify(obj);
            }
            return obj;
        }
        /// <summary>
        /// Save Config using Json
        /// </summary>
        /// <param name="pathFileName"></param>
        /// <param name="obj"></param>
        public void Save(string pathFileName, CSerialize obj)
        {
            // The version written is always that of versionCurrent, so a later Load passes the
            // callback the version the file was saved with.
            obj.version = obj.versionCurrent();
            SaveObject(pathFileName, obj);
        }

        public void InitDefaults<T>(T init) where T : CSerialize
        {
            this.RaiseOnVerify(init, 0);
        }
        public void Verify<T>(T verify) where T : CSerialize
        {
            // Passes this instance's version field, which for a loaded object is the value read
            // from the file.
            this.RaiseOnVerify(verify, this.version);
        }
        public Action<CSerialize, int>? OnVerify { get => onVerify; set => onVerify = value; }
        public void RaiseOnVerify<T>(T verify, int version) where T : CSerialize
        {
            OnVerify?.Invoke(verify, version);
        }

        #region Serializer
        public static void SaveObject(string serverPathFileName, object obj)
        {
            SaveObjectUsingJson(serverPathFileName, obj);
        }
        public static void SaveObjectUsingJson(string serverPathFileName, object obj)
        {
            try
            {

                // ChangeExtension turns settings and settings.cfg both into settings.json, so Save
                // and Load use the same file whatever extension is passed.
                string pathFileName = Path.ChangeExtension(serverPathFileName, FileExtensionJson);

                string json = JsonConvert.SerializeObject(obj);
                File.WriteAllText(pathFileName, json);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        public static T? LoadObject<T>(string serverPathFileName, string errMsg) where T : class
        {
            try
            {
                string pathFileName = Path.ChangeExtension(serverPathFileName, FileExtensionJson);
                if (File.Exists(pathFileName))
                    return CSerialize.LoadObjectUsingJson<T>(pathFileName, errMsg);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
            return null;

        }
        public static T? LoadObjectUsingJson<T>(string serverPathFileName, string errMsg)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(serverPathFileName) && File.Exists(serverPathFileName))
                    return JsonConvert.DeserializeObject<T>(File.ReadAllText(serverPathFileName));
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
                // Deleting the unreadable file makes the next Load fall back to a fresh object
                // with defaults.
                CLogger.Log.Warn($"Deleting broken {errMsg} File:{serverPathFileName}");
                try
                {
                    File.Delete(serverPathFileName);
                }
                catch (Exception ex2)
                {
                    CLogger.Log.Error(ex2);
                }
            }
            return default(T);
        }

        protected CSerialize()
        {
        }
        #endregion Serializer
    }
}
