// Stand-in for the engine's web requests: WWW does the real HTTP request with HttpClient in the background
// (so HTTPS_PROXY points the game's hosts at a local server); a coroutine that yields it resumes when done.
// The device trusts the game server stand-in's certificate (stubs/GameServer/server.crt) besides its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly X509Certificate2 standIn = X509Certificate2.CreateFromPem(
            new StreamReader(typeof(WWW).Assembly.GetManifestResourceStream("server.crt")).ReadToEnd());
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            SslOptions = new SslClientAuthenticationOptions { RemoteCertificateValidationCallback = Trusted },
        });

        // A certificate the system trusts, or one whose chain ends in the stand-in's, for the host asked.
        static bool Trusted(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors != SslPolicyErrors.RemoteCertificateChainErrors)
                return errors == SslPolicyErrors.None;
            using X509Chain own = new X509Chain();
            own.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            own.ChainPolicy.CustomTrustStore.Add(standIn);
            own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            return own.Build(new X509Certificate2(certificate));
        }

        volatile bool done;
        string errorText;
        byte[] body;

        public WWW(string url)
        {
            Send(new HttpRequestMessage(HttpMethod.Get, url));
        }

        public WWW(string url, WWWForm form)
        {
            Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = form.Content() });
        }

        async void Send(HttpRequestMessage request)
        {
            try
            {
                HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false);
                body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                errorText = e.Message;
            }
            done = true;
        }

        public bool isDone
        {
            get { return done; }
        }

        public string error
        {
            get { return done ? errorText : null; }
        }

        public byte[] bytes
        {
            get { return body ?? new byte[0]; }
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(bytes); }
        }

        public Texture2D texture
        {
            get { return Texture2D.FromPNG(bytes) ?? new Texture2D(8, 8); }
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s);
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<(string name, byte[] data, string fileName, string mimeType)> files
            = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int value)
        {
            AddField(fieldName, value.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            files.Add((fieldName, contents, fileName, mimeType));
        }

        // URL-encoded, or multipart when the form carries a file.
        internal HttpContent Content()
        {
            if (files.Count == 0)
                return new FormUrlEncodedContent(fields);
            MultipartFormDataContent multipart = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> field in fields)
                multipart.Add(new StringContent(field.Value), field.Key);
            foreach (var file in files)
            {
                ByteArrayContent content = new ByteArrayContent(file.data);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(file.mimeType);
                multipart.Add(content, file.name, file.fileName);
            }
            return multipart;
        }
    }
}
