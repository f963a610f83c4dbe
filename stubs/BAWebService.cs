// Stand-in for the backup server's web service (.../BackupAgentServices/BAWebService.asmx, the settings' webref).
// It keeps each account on this machine in <temp>/BAWebService/<host of Url>/<user>/: the password of its first
// login, a folder of numbered versions for each stored file, the secret key and an outbox of e-mails.
namespace BackupAgent.WebService.BAService
{
    using System;
    using System.IO;
    using System.Linq;

    public class BAWebService
    {
        private const int DefaultRetention = 5;

        public string Url { get; set; }

        public int Timeout { get; set; }

        public string GetVersion()
        {
            return "3.10.2.0";
        }

        public bool Login(string user, string password)
        {
            string passwordFile = Path.Combine(AccountFolder(user), "password");
            if (!File.Exists(passwordFile))
            {
                File.WriteAllText(passwordFile, password);
            }

            return File.ReadAllText(passwordFile) == password;
        }

        public long GetUsedSize(string user, string password)
        {
            return Versions(FilesFolder(user, password)).Sum(version => new FileInfo(version).Length);
        }

        public long UploadFile(string user, string password, string computer, string path, byte[] data)
        {
            string folder = FileFolder(user, password, computer, path);
            string last = Versions(folder).LastOrDefault();
            int next = last == null ? 1 : int.Parse(Path.GetFileNameWithoutExtension(last)) + 1;
            File.WriteAllBytes(Path.Combine(folder, next.ToString("D9") + ".version"), data);
            string retention = Path.Combine(folder, "retention");
            Trim(folder, File.Exists(retention) ? int.Parse(File.ReadAllText(retention)) : DefaultRetention);
            return GetUsedSize(user, password);
        }

        public string[] ListFiles(string user, string password, string computer, string path)
        {
            string folder = path.TrimEnd('/', '\\');
            return Directory.GetDirectories(Path.Combine(FilesFolder(user, password), computer))
                .Select(stored => Uri.UnescapeDataString(Path.GetFileName(stored)))
                .Where(stored => stored == folder || stored.StartsWith(folder + Path.DirectorySeparatorChar))
                .ToArray();
        }

        public byte[] DownloadFile(string user, string password, string computer, string path)
        {
            return File.ReadAllBytes(Versions(FileFolder(user, password, computer, path)).Last());
        }

        public void DeleteFiles(string user, string password, string computer, string path, bool oldVersionsOnly)
        {
            foreach (string file in ListFiles(user, password, computer, path))
            {
                string folder = FileFolder(user, password, computer, file);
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
            foreach (string file in ListFiles(user, password, computer, path))
            {
                string folder = FileFolder(user, password, computer, file);
                File.WriteAllText(Path.Combine(folder, "retention"), versions.ToString());
                Trim(folder, versions);
            }
        }

        public void StoreSecretKey(string user, string password, string key)
        {
            File.WriteAllText(Path.Combine(CheckedAccount(user, password), "secret.key"), key);
        }

        public void SendEMail(string user, string password, string language, string subject, string body)
        {
            string outbox = Directory.CreateDirectory(Path.Combine(CheckedAccount(user, password), "outbox")).FullName;
            File.WriteAllText(Path.Combine(outbox, DateTime.Now.Ticks + ".eml"), "Subject: " + subject + "\nContent-Language: " + language + "\n\n" + body);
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

        private string AccountFolder(string user)
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "BAWebService", new Uri(Url).Host, user)).FullName;
        }

        private string CheckedAccount(string user, string password)
        {
            if (!Login(user, password))
            {
                throw new UnauthorizedAccessException("Login failed for " + user);
            }

            return AccountFolder(user);
        }

        private string FilesFolder(string user, string password)
        {
            return Directory.CreateDirectory(Path.Combine(CheckedAccount(user, password), "files")).FullName;
        }

        private string FileFolder(string user, string password, string computer, string path)
        {
            return Directory.CreateDirectory(Path.Combine(FilesFolder(user, password), computer, Uri.EscapeDataString(path))).FullName;
        }
    }
}
