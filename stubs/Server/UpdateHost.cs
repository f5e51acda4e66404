// Stand-in for the game's servers: the asset-bundle update host (checklist.txt and bundle files).
using System.IO;

namespace GameServerStandIn
{
    /// <summary>
    /// Serves GET …/&lt;game&gt;/AssetBundle[_Dev_888x]/{version}/{platform}/{name} and …/patch/{patch_version}/{name}
    /// (the paths AssetConfig builds) from the assets folder: {folder}/{name}, a patch file from
    /// {folder}/patch/{patch_version}/{name} when it exists, else {folder}/{name}.
    /// </summary>
    public class UpdateHost
    {
        private readonly string mFolder;
        private readonly HttpHost mHost;

        public UpdateHost(string folder)
        {
            mFolder = Path.GetFullPath(folder);
            mHost = new HttpHost("update", Handle);
        }

        public int Port { get { return mHost.Port; } }

        public void Start(int port)
        {
            mHost.Start(port);
        }

        public void Stop()
        {
            mHost.Stop();
        }

        private HttpResponse Handle(HttpRequest request)
        {
            if (request.Method != "GET" && request.Method != "HEAD")
            {
                return HttpResponse.Text(400, "GET only", "text/plain");
            }
            // Segments: <game>/AssetBundle*/{version}/{platform}/rest...
            string[] segments = request.Path.Trim('/').Split('/');
            int start = -1;
            for (int i = 0; i < segments.Length; i++)
            {
                if (segments[i].StartsWith("AssetBundle"))
                {
                    start = i + 3;
                    break;
                }
            }
            if (start < 0 || start >= segments.Length)
            {
                return HttpResponse.Text(404, "not found", "text/plain");
            }
            string rest = string.Join("/", segments, start, segments.Length - start);
            string file = Resolve(rest);
            if (file == null && rest.StartsWith("patch/"))
            {
                string[] parts = rest.Split(new[] { '/' }, 3);
                file = parts.Length == 3 ? Resolve(parts[2]) : null;
            }
            if (file == null)
            {
                return HttpResponse.Text(404, "not found", "text/plain");
            }
            return new HttpResponse { Status = 200, ContentType = "application/octet-stream", Body = File.ReadAllBytes(file) };
        }

        /// <summary>
        /// The full path of an existing file inside the folder, or null (names that leave the folder too).
        /// </summary>
        private string Resolve(string relative)
        {
            if (relative.Length == 0 || relative.Contains(".."))
            {
                return null;
            }
            string full = Path.GetFullPath(Path.Combine(mFolder, relative));
            if (!full.StartsWith(mFolder + Path.DirectorySeparatorChar) || !File.Exists(full))
            {
                return null;
            }
            return full;
        }
    }
}
