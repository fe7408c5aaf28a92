using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// The windows of one account (server address, user key and id): those open at sign-out or
    /// shutdown, and the latest closed one of each type. Each account has its own file.
    /// </summary>
    public class WindowPersistenceConfig : Config
    {
        public WindowPersistenceConfig()
        {
            this.WindowPersistences = new List<WindowPersistence>();
            this.LatestClosedWindowPersistences = new List<WindowPersistence>();
        }

        public WindowPersistenceConfig(WindowPersistenceConfig other)
        {
            this.ServiceUri = other.ServiceUri;
            this.UserKey = other.UserKey;
            this.UserId = other.UserId;
            this.WindowPersistences = other.WindowPersistences.ToList();
            this.LatestClosedWindowPersistences = other.LatestClosedWindowPersistences.ToList();
        }

        public string ServiceUri { get; set; }

        public int UserKey { get; set; }

        public string UserId { get; set; }

        public IList<WindowPersistence> WindowPersistences { get; set; }

        public IList<WindowPersistence> LatestClosedWindowPersistences { get; set; }

        protected override string FileName
        {
            get { return GetFileName(this.ServiceUri, this.UserKey, this.UserId); }
        }

        private static string GetFileName(string serviceUri, int userKey, string userId)
        {
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(string.Format("{0}\n{1}\n{2}", serviceUri, userKey, userId)));
                return "WindowPersistence-" + string.Concat(hash.Select(b => b.ToString("x2"))) + ".xml";
            }
        }

        /// <summary>
        /// The account's windows; none when the account has saved nothing yet.
        /// </summary>
        public static WindowPersistenceConfig Load(string serviceUri, int userKey, string userId)
        {
            if (serviceUri == null)
                throw new ArgumentNullException("serviceUri");
            if (userId == null)
                throw new ArgumentNullException("userId");

            var config = Load<WindowPersistenceConfig>(GetFileName(serviceUri, userKey, userId));
            config.ServiceUri = serviceUri;
            config.UserKey = userKey;
            config.UserId = userId;
            return config;
        }
    }
}
