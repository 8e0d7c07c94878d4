// Stand-in for the mail service (MailGunURL), which cannot be had here: takes
// POST <domain>/messages (multipart or url-encoded form) and writes each message into an outbox
// folder: one sub-folder per message with message.txt (the form fields) and the attached files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace DalnoLin.Servers
{
    public class MailService : StandInServer
    {
        private readonly string m_outboxFolder;

        public MailService(string outboxFolder, int port = 0) : base(port)
        {
            m_outboxFolder = outboxFolder;
            Directory.CreateDirectory(outboxFolder);
        }

        /// <summary>
        /// Requests are accepted without reading the Authorization header, unlike Mailgun, which
        /// answers 401 without valid API credentials. No field is checked either, whereas Mailgun
        /// answers 400 when a required one such as from is missing.
        /// </summary>
        protected override void Handle(HttpListenerContext _context)
        {
            string[] segments = _context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string contentType = _context.Request.ContentType ?? "";
            if (_context.Request.HttpMethod != "POST" || segments.Length < 2 || segments[segments.Length - 1] != "messages")
            {
                Answer(_context, 404, "text/plain", new byte[0]);
                return;
            }

            byte[] body;
            using (var memory = new MemoryStream())
            {
                _context.Request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            var fields = new List<KeyValuePair<string, string>>();
            var files = new List<KeyValuePair<string, byte[]>>();
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                ReadMultipart(body, Regex.Match(contentType, "boundary=\"?([^\";]+)\"?").Groups[1].Value, fields, files);
            }
            else if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string pair in Encoding.UTF8.GetString(body).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameValue = pair.Split(new[] { '=' }, 2);
                    fields.Add(new KeyValuePair<string, string>(Decode(nameValue[0]), nameValue.Length > 1 ? Decode(nameValue[1]) : ""));
                }
            }
            else
            {
                Answer(_context, 400, "text/plain", new byte[0]);
                return;
            }

            string id = Guid.NewGuid().ToString("N");
            string folder = Path.Combine(m_outboxFolder, id);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "message.txt"),
                string.Concat(fields.Select(f => f.Key + ": " + f.Value + Environment.NewLine)), Encoding.UTF8);
            foreach (var file in files)
            {
                File.WriteAllBytes(Path.Combine(folder, file.Key), file.Value);
            }

            // Mailgun returns the id in angle brackets with a longer message text; here the id is
            // a bare GUID.
            AnswerJson(_context, 200, "{\"id\":\"" + id + "\",\"message\":\"Queued\"}");
        }

        private static string Decode(string _text)
        {
            return Uri.UnescapeDataString(_text.Replace('+', ' '));
        }

        private static void ReadMultipart(byte[] _body, string _boundary, List<KeyValuePair<string, string>> _fields, List<KeyValuePair<string, byte[]>> _files)
        {
            // Latin-1 maps each byte to one char, so indexes in the text are indexes in the body.
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(_body);
            string delimiter = "--" + _boundary;
            int start = text.IndexOf(delimiter, StringComparison.Ordinal);
            while (start >= 0)
            {
                start += delimiter.Length;
                int end = text.IndexOf("\r\n" + delimiter, start, StringComparison.Ordinal);
                int headersEnd = text.IndexOf("\r\n\r\n", start, StringComparison.Ordinal);
                if (end < 0 || headersEnd < 0 || headersEnd > end)
                {
                    return;
                }

                string headers = text.Substring(start, headersEnd - start);
                int dataStart = headersEnd + 4;
                string name = Regex.Match(headers, "\\bname=\"?([^\";\\r\\n]*)").Groups[1].Value;
                Match fileNameStar = Regex.Match(headers, "filename\\*=(?:utf-8|UTF-8)''([^;\\r\\n]*)");
                Match fileName = Regex.Match(headers, "filename=\"?([^\";\\r\\n]*)");

                if (fileNameStar.Success || fileName.Success)
                {
                    string file = fileNameStar.Success ? Uri.UnescapeDataString(fileNameStar.Groups[1].Value) : fileName.Groups[1].Value;
                    // Only the file name is kept, so a part can't write outside its message folder.
                    file = Path.GetFileName(file.Replace('\\', '/').Split('/').Last());
                    byte[] data = new byte[end - dataStart];
                    Array.Copy(_body, dataStart, data, 0, data.Length);
                    _files.Add(new KeyValuePair<string, byte[]>(file.Length > 0 ? file : name, data));
                }
                else
                {
                    _fields.Add(new KeyValuePair<string, string>(name, Encoding.UTF8.GetString(_body, dataStart, end - dataStart)));
                }
                start = end + 2;
            }
        }
    }
}
