// Stand-in for the template site (Settings.Site), which cannot be had here: a static file server
// over a folder (templates/lstTemplates.json, template JSON, previews, isalive.php, update/<app>.json).
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace DalnoLin.Servers
{
    public class TemplateSite : StandInServer
    {
        private readonly string m_rootFolder;

        public TemplateSite(string rootFolder)
        {
            m_rootFolder = Path.GetFullPath(rootFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        protected override void Handle(HttpListenerContext _context)
        {
            if (_context.Request.HttpMethod != "GET")
            {
                Answer(_context, 405, "text/plain", new byte[0]);
                return;
            }

            // Empty segments are dropped, so "/templates//a.json" (as the program asks) is "templates/a.json".
            string[] segments = _context.Request.Url.AbsolutePath.Split('/')
                .Where(s => s.Length > 0).Select(Uri.UnescapeDataString).ToArray();
            string path = Path.GetFullPath(Path.Combine(m_rootFolder, Path.Combine(segments)));

            if (!path.StartsWith(m_rootFolder, StringComparison.Ordinal) || !File.Exists(path))
            {
                Answer(_context, 404, "text/plain", new byte[0]);
                return;
            }

            string contentType;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".json": contentType = "application/json; charset=utf-8"; break;
                case ".png": contentType = "image/png"; break;
                case ".jpg":
                case ".jpeg": contentType = "image/jpeg"; break;
                default: contentType = "text/plain; charset=utf-8"; break;
            }
            Answer(_context, 200, contentType, File.ReadAllBytes(path));
        }
    }
}
