namespace WelneVel.Transports
{
    /// <summary>
    /// What a Downloader fetches and where it saves it.
    /// </summary>
    public class DownloadInfo
    {
        public string Url { get; private set; }

        public string Title { get; private set; }

        public string SaveFilePath { get; private set; }

        public string Referer { get; private set; }

        public string Id { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public object Tag { get; set; }

        /// <summary>Expected size in bytes, used for progress when the server sends no length.</summary>
        public long FileSize { get; set; }

        public void Create(string url, string title, string saveFilePath, string referer, string id, string userName = null, string password = null)
        {
            Url = url;
            Title = title;
            SaveFilePath = saveFilePath;
            Referer = referer;
            Id = id;
            UserName = userName;
            Password = password;
        }
    }
}
