using SocialNewsApp.Models;
using SocialNewsApp.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// SettingsStorage is one file for the whole run, so tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SocialNewsApp.Tests
{
    /// <summary>Starts the stand-in server once, and the program over it as often as a test asks.</summary>
    static class Harness
    {
        public static readonly string Address = StartServer();

        static string StartServer()
        {
            // .NET puts ApplicationData, and so SettingsStorage's file, under XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
            var server = NewsServer.Build(["--urls", "http://127.0.0.1:0"]);
            server.StartAsync().Wait();
            return server.Urls.First() + "/api/";
        }

        public static string NewName() => "user" + Guid.NewGuid().ToString("N")[..8];

        /// <summary>A new start of the program, which keeps a saved login.</summary>
        public static async Task<MainViewModel> Start(string address = null)
        {
            var main = new MainViewModel(new API(address ?? Address));
            await main.RefreshCommand.ExecutionTask;
            return main;
        }

        public static async Task<MainViewModel> LogIn(string name = null, MainViewModel main = null)
        {
            main ??= await Start();
            main.ShowLoginCommand.Execute(null);
            (main.UserName, main.Password) = (name ?? NewName(), "secret");
            await main.RegisterCommand.ExecuteAsync(null);
            await main.LogInCommand.ExecuteAsync(null);
            return main;
        }

        /// <summary>Submits a post through the editor and opens its details.</summary>
        public static async Task<PostViewModel> Submit(this MainViewModel main, string title = "A post")
        {
            main.NewPostCommand.Execute(null);
            (main.PostEditor.Title, main.PostEditor.Link, main.PostEditor.Text) = (title, "https://example.com/a", "Body");
            await main.PostEditor.SubmitCommand.ExecuteAsync(null);
            await main.SortCommand.ExecuteAsync("new");
            await main.Feed.Posts[0].DetailsCommand.ExecuteAsync(null);
            return main.SelectedPost;
        }
    }
}
