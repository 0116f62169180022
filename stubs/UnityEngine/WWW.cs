// Unity 引擎的替身（stand-in for the Unity engine）：WWW下载，http(s)与file://，在后台进行
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient mClient = new HttpClient();
        readonly CancellationTokenSource mCancel = new CancellationTokenSource();
        volatile bool mIsDone;
        volatile float mProgress;
        byte[] mBytes;

        public WWW(string url)
        {
            Task.Run(() => Load(url));
        }

        public bool isDone { get { return mIsDone; } }
        public string error { get; private set; }
        public float progress { get { return mProgress; } }
        public byte[] bytes { get { return mBytes; } }

        public string text
        {
            get { return mBytes == null ? "" : new StreamReader(new MemoryStream(mBytes)).ReadToEnd(); }
        }

        async Task Load(string url)
        {
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                    mBytes = await LoadHttp(url);
                else
                {
                    //file://的地址，忽略查询字符串
                    string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
                    if (path.Contains("?"))
                        path = path.Remove(path.IndexOf('?'));
                    mBytes = await File.ReadAllBytesAsync(path, mCancel.Token);
                }
                mProgress = 1f;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            mIsDone = true;
        }

        async Task<byte[]> LoadHttp(string url)
        {
            using (HttpResponseMessage response = await mClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, mCancel.Token))
            {
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
                long? length = response.Content.Headers.ContentLength;
                using (Stream stream = await response.Content.ReadAsStreamAsync(mCancel.Token))
                {
                    MemoryStream result = new MemoryStream();
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, mCancel.Token)) > 0)
                    {
                        result.Write(buffer, 0, read);
                        if (length > 0)
                            mProgress = (float)result.Length / length.Value;
                    }
                    return result.ToArray();
                }
            }
        }

        public void Dispose()
        {
            mCancel.Cancel();
        }
    }
}
