using System;
using System.IO;

namespace SocialNewsApp.Persistence
{
    /// <summary>
    /// Keeps the login token in a file under the user's application data, so a login outlives a
    /// restart. Null when there is none.
    /// </summary>
    public static class SettingsStorage
    {
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "SocialNewsApp", "token");

        public static string Token
        {
            get => File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;
            set
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                if (value == null)
                    File.Delete(FilePath);
                else
                    File.WriteAllText(FilePath, value);
            }
        }
    }
}
