// Stand-in for the backup server's web service (the settings' webref). It keeps each account in
// <temp>/BAWebService/<host of Url>/<user>/.
namespace BackupAgent.WebService.BAService
{
    using System;
    using System.IO;
    using System.Linq;

    public class BAWebService
    {
        public string Url { get; set; }

        /// <summary>
        /// Kept but never applied here. The web service proxy uses Timeout to bound each request.
        /// </summary>
        public int Timeout { get; set; }

        public string GetVersion()
        {
            // A fixed version, where the proxy asks the server for it.
            return "3.10.2.0";
        }

        public bool Login(string user, string password)
        {
            string passwordFile = Path.Combine(Account(user), "password");
            if (!File.Exists(passwordFile))
            {
                File.WriteAllText(passwordFile, password);
            }

            return File.ReadAllText(passwordFile) == password;
        }

        public long GetUsedSize(string user, string password)
        {
            return Versions(Folder(user, password, "files")).Sum(version => new FileInfo(version).Length);
        }

        public long UploadFile(string user, string password, string computer, string path, byte[] data)
        {
            string folder = Folder(user, password, "files", computer, Uri.EscapeDataString(path));
            File.WriteAllBytes(Path.Combine(folder, DateTime.UtcNow.Ticks + ".version"), data);
            string retention = Path.Combine(folder, "retention");
            Trim(folder, File.Exists(retention) ? int.Parse(File.ReadAllText(retention)) : 5);
            return GetUsedSize(user, password);
        }

        public string[] ListFiles(string user, string password, string computer, string path)
        {
            return Stored(user, password, computer, path).Select(folder => Uri.UnescapeDataString(Path.GetFileName(folder))).ToArray();
        }

        public byte[] DownloadFile(string user, string password, string computer, string path)
        {
            return File.ReadAllBytes(Versions(Folder(user, password, "files", computer, Uri.EscapeDataString(path))).Last());
        }

        public void DeleteFiles(string user, string password, string computer, string path, bool oldVersionsOnly)
        {
            foreach (string folder in Stored(user, password, computer, path))
            {
                if (oldVersionsOnly)
                {
                    Trim(folder, 1);
                }
                else
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        public void SetRetention(string user, string password, string computer, string path, int versions)
        {
            foreach (string folder in Stored(user, password, computer, path))
            {
                File.WriteAllText(Path.Combine(folder, "retention"), versions.ToString());
                Trim(folder, versions);
            }
        }

        public void StoreSecretKey(string user, string password, string key)
        {
            File.WriteAllText(Path.Combine(Folder(user, password), "secret.key"), key);
        }

        public void SendEMail(string user, string password, string language, string subject, string body)
        {
            File.WriteAllText(Path.Combine(Folder(user, password, "outbox"), DateTime.UtcNow.Ticks + ".eml"), "Subject: " + subject + "\nContent-Language: " + language + "\n\n" + body);
        }

        private static string[] Versions(string folder)
        {
            return Directory.GetFiles(folder, "*.version", SearchOption.AllDirectories).OrderBy(version => version).ToArray();
        }

        private static void Trim(string folder, int keep)
        {
            foreach (string version in Versions(folder).Reverse().Skip(keep))
            {
                File.Delete(version);
            }
        }

        private string[] Stored(string user, string password, string computer, string path)
        {
            string prefix = path.TrimEnd('/', '\\');
            return Directory.GetDirectories(Folder(user, password, "files", computer)).Where(folder =>
            {
                string stored = Uri.UnescapeDataString(Path.GetFileName(folder));
                return stored == prefix || stored.StartsWith(prefix + Path.DirectorySeparatorChar);
            }).ToArray();
        }

        private string Account(string user)
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "BAWebService", new Uri(Url).Host, user)).FullName;
        }

        private string Folder(string user, string password, params string[] names)
        {
            if (!Login(user, password))
            {
                throw new UnauthorizedAccessException();
            }

            return Directory.CreateDirectory(Path.Combine(new[] { Account(user) }.Concat(names).ToArray())).FullName;
        }
    }
}
