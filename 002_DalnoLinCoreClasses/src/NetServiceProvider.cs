/*
 * Wraps outbound HTTP work in static helpers: downloading a URL into a temporary file and moving
 * it under a destination folder, probing a site's isalive.php endpoint, and sending GET or JSON
 * POST requests that return the response body as text. Each method that makes a request first adds
 * TLS 1.2 to the process-wide ServicePointManager protocol set, so that setting stays enabled for
 * all later connections. NetworkConnected runs the TestURL check against the site from
 * ServiceProvider.Settings.
 */
using Newtonsoft.Json;
using RestSharp;
using DalnoLin.Devices;
using System;
using System.IO;
using System.Net;
using System.Net.Http;

namespace DalnoLin.Core.Classes
{
    public class NetServiceProvider
    {
        /// <summary>
        /// Downloads into a fresh temporary file from Path.GetTempFileName and returns its path,
        /// leaving deletion to the caller; any exception is logged with the URL and turns into a
        /// null return.
        /// </summary>
        public static String GetFileFromURL(String _url)
        {
            try
            {
                string temp = Path.GetTempFileName();
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("user-agent", "Other)");
                    ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;
                    client.DownloadFile(_url, temp);
                    return temp;
                }
            }
            catch (Exception ex)
            {
                Log.Error(" --- Erreur lors du téléchargement de l'URL : " + _url, ex);
                return null;
            }
        }


        /// <summary>
        /// Returns true only when the relative file stays inside _destPath, downloads, and is
        /// copied there; a path escaping the folder or a failed download gives false.
        /// </summary>
        public static bool DownloadFileFromURLAndCopy(String _url, string _srcFile, string _destPath)
        {
            // Backslashes become forward slashes for the URL only, so "sub\a.txt" is fetched from
            // _url + "/sub/a.txt" while the destination still uses the original _srcFile.
            String srcFile = _srcFile.Replace("\\", "/");
            if (!IsInsideFolder(_destPath, Path.Combine(_destPath, _srcFile)))
            {
                return false;
            }
            string file = GetFileFromURL(_url+ "/" + srcFile);
            if(file != null)
            {
                string destDir = Path.GetDirectoryName(Path.Combine(_destPath, _srcFile));
                string destFile = Path.GetFileName(Path.Combine(_destPath, _srcFile));

                // Vérification si le repertoire de destination existe
                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }

                // Overwrites an existing file of the same name, then deletes the temporary copy.
                File.Copy(file, Path.Combine(destDir, destFile), true);
                File.Delete(file);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves both paths to absolute form, with an empty or null base meaning the current
        /// directory, and tests for a case-insensitive prefix match.
        /// </summary>
        private static bool IsInsideFolder(string _baseDir, string _path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(_baseDir) ? "." : _baseDir);
            // The trailing separator stops a sibling such as C:\database\x from matching the base
            // C:\data.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string pathFull = Path.GetFullPath(_path);
            return pathFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Sends a GET to _site + "/isalive.php" and blocks on the result; only a 200 status gives
        /// true, while any other status or an HttpRequestException gives false.
        /// </summary>
        public static bool TestURL(string _site)
        {
            var client = new RestClient();
            var request = new RestRequest(_site + "/isalive.php");
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;

           
                try
                {
                    if (client.GetAsync(request).GetAwaiter().GetResult().StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                }
                catch(HttpRequestException)
                {
                    return false;
                }
            return false;
        }
        public static bool NetworkConnected()
        {
            return TestURL(ServiceProvider.Settings.Site);
        }
        /// <summary>
        /// Writes _data as the body of a blocking POST with content type text/json and returns the
        /// whole response text; exceptions from the request or response propagate to the caller.
        /// </summary>
        public static string SendPostData2(string _url, string _data)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(_url);
            httpWebRequest.ContentType = "text/json";
            httpWebRequest.Method = "POST";
      
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
               
                streamWriter.Write(_data);
                streamWriter.Flush();
            }
            var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Posts _data as a JSON string body and blocks for the reply; the body is returned only
        /// for status 200, otherwise an empty string, and the URL is logged either way.
        /// </summary>
        public static string SendPostData(string _url, string _data)
        {
            string result = "";
            var client = new RestClient();

            var request = new RestRequest(_url);
            request.AddStringBody(_data, ContentType.Json);
            request.RequestFormat = DataFormat.None;
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;
            try
            {
                var response = client.PostAsync(request).GetAwaiter().GetResult();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    result = response.Content;
                }
            }
            catch (HttpRequestException)
            {
                result = string.Empty;
            }
            Log.Debug(" --- SendWebService : " + _url);
            return result;
        }
        /// <summary>
        /// Follows the same pattern as SendPostData, but with a GET request and no body.
        /// </summary>
        public static string GetData(string _url)
        {
            string result = "";

            var client = new RestClient();

            var request = new RestRequest(_url);
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;
            try
            {
                var response = client.GetAsync(request).GetAwaiter().GetResult();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    result = response.Content;
                }
            }
            catch (HttpRequestException)
            {
                result = string.Empty;
            }
            Log.Debug(" --- SendWebService : " + _url);
            return result;
        }
    }
}
