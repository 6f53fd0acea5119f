// Stands in for the Unity engine: WWW, a download in the background (http, https or file addresses).
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<byte[]> download;
        Texture2D tex;

        public WWW(string url)
        {
            this.url = url;
            Uri uri;
            download = Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile
                ? Task.Run(() => File.ReadAllBytes(uri.LocalPath))
                : Task.Run(() => client.GetByteArrayAsync(url));   // a malformed address fails the download, as in the engine
        }

        public string url { get; }
        public bool isDone { get { return download.IsCompleted; } }
        /// <summary>Null on success, else the reason the download failed.</summary>
        public string error { get { return !isDone || download.Status == TaskStatus.RanToCompletion ? null : download.Exception?.GetBaseException().Message ?? "cancelled"; } }
        public byte[] bytes { get { return isDone && error == null ? download.Result : new byte[0]; } }

        /// <summary>A texture sized from the PNG or JPEG header of the data (pixels are not decoded).</summary>
        public Texture2D texture
        {
            get
            {
                if (tex != null) return tex;
                byte[] b = bytes;
                int w = 0, h = 0;
                if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P')
                {
                    w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                    h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                }
                else
                    for (int i = 2; i + 8 < b.Length && b[0] == 0xFF && b[1] == 0xD8; i += 2 + ((b[i + 2] << 8) | b[i + 3]))
                        if (b[i] == 0xFF && b[i + 1] >= 0xC0 && b[i + 1] <= 0xC2) { h = (b[i + 5] << 8) | b[i + 6]; w = (b[i + 7] << 8) | b[i + 8]; break; }
                return tex = new Texture2D(w, h) { name = Path.GetFileNameWithoutExtension(url) };
            }
        }

        public void Dispose() { }
    }
}
