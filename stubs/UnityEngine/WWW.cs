// Part of a stand-in for the Unity engine: WWW downloads, asset bundles and text assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient http = new HttpClient();
        private byte[] _bytes;
        private string _error;
        private volatile bool _isDone;
        private AssetBundle _bundle;
        private bool _bundleMade;

        /// <summary>Starts loading at once in the background: file:, http: and https: URLs.</summary>
        public WWW(string url)
        {
            this.url = url;
            Task.Run(Load);
        }

        public string url { get; private set; }
        public bool isDone { get { return _isDone; } }
        public byte[] bytes { get { return _bytes; } }
        public string error { get { return _error; } }
        /// <summary>
        /// Always decoded as UTF-8 here, while Unity uses the charset named in the response headers
        /// when there is one.
        /// </summary>
        public string text { get { return Utf8(_bytes); } }
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>The bundle in bytes, or null when there is an error or bytes are not a zip archive.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!_isDone) return null;
                if (!_bundleMade)
                {
                    _bundleMade = true;
                    if (_error == null && _bytes != null) _bundle = AssetBundle.FromZip(_bytes);
                }
                return _bundle;
            }
        }

        /// <summary>Lets go of the downloaded bytes; a bundle already taken from them stays.</summary>
        public void Dispose()
        {
            _bytes = null;
        }

        private async Task Load()
        {
            try
            {
                string u = url ?? "";
                if (u.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    int q = u.IndexOf('?');
                    string path = (q >= 0 ? u.Substring(0, q) : u).Substring(5);
                    if (path.StartsWith("/")) path = "/" + path.TrimStart('/');
                    try { _bytes = File.ReadAllBytes(path); }
                    catch (Exception) { _error = "Couldn't open file " + path; }
                }
                else if (u.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || u.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                {
                    using (HttpResponseMessage resp = await http.GetAsync(u))
                    {
                        if (resp.IsSuccessStatusCode) _bytes = await resp.Content.ReadAsByteArrayAsync();
                        else _error = (int)resp.StatusCode + " " + (resp.ReasonPhrase ?? resp.StatusCode.ToString());
                    }
                }
                else _error = "Unsupported URL " + url;
            }
            catch (Exception e)
            {
                _bytes = null;
                _error = e.Message;
            }
            finally
            {
                _isDone = true;
            }
        }

        /// <summary>UTF-8 text without a byte order mark; "" for null.</summary>
        internal static string Utf8(byte[] data)
        {
            if (data == null) return "";
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(data, skip, data.Length - skip);
        }
    }

    /// <summary>The stand-in's bundle file is a zip archive whose entries are the assets by name.</summary>
    public class AssetBundle : Object
    {
        private readonly List<KeyValuePair<string, byte[]>> entries;

        private AssetBundle(List<KeyValuePair<string, byte[]>> entries) { this.entries = entries; }

        internal static AssetBundle FromZip(byte[] data)
        {
            try
            {
                var list = new List<KeyValuePair<string, byte[]>>();
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        using (Stream s = e.Open())
                        {
                            var ms = new MemoryStream();
                            s.CopyTo(ms);
                            list.Add(new KeyValuePair<string, byte[]>(e.FullName, ms.ToArray()));
                        }
                    }
                }
                return new AssetBundle(list);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string FileName(string entry) { return entry.Substring(entry.LastIndexOf('/') + 1); }

        /// <summary>The entry named name (with or without its extension) as a TextAsset, when type accepts one.</summary>
        public Object Load(string name, Type type)
        {
            // Only TextAsset results are possible here, matched on the entry's file name alone,
            // while Unity's bundles hold assets of any type.
            foreach (var e in entries)
            {
                string file = FileName(e.Key);
                if (Path.GetFileNameWithoutExtension(file) == name || file == name)
                    return type == null || type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(e.Value) { name = name } : null;
            }
            return null;
        }

        public Object[] LoadAll()
        {
            var all = new Object[entries.Count];
            for (int i = 0; i < all.Length; i++)
                all[i] = new TextAsset(entries[i].Value) { name = Path.GetFileNameWithoutExtension(FileName(entries[i].Key)) };
            return all;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text { get { return WWW.Utf8(_bytes); } }
        public byte[] bytes { get { return _bytes; } }
    }
}
