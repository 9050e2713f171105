/*
 * Wraps an HttpClient for a social news backend: login, registration, the current user, post
 * listings and details, and creating, editing, deleting and upvoting posts and comments. The
 * private Token property is the single place that keeps the in-memory token, the Bearer header and
 * SettingsStorage in step. The constructor restores the stored token, so a saved session carries
 * over to a new instance. Most mutating calls read a Message body whatever the status, then return
 * its text on success or throw it as an Exception.
 */
using SocialNewsApp.Persistence;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace SocialNewsApp.Models
{
    public class API
    {
        private readonly HttpClient http;
        /// <summary>
        /// Backing field for Token; assign through Token so the header and storage change with it.
        /// </summary>
        private string token;
        private string Token
        {

            get => token;
            // A blank or whitespace value counts as logging out, so the header, the field and the
            // stored token are all cleared together rather than sending an empty Bearer value.
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    http.DefaultRequestHeaders.Authorization = null;
                    token = null;
                    SettingsStorage.Token = null;
                }
                else
                {
                    http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", value);
                    token = value;
                    SettingsStorage.Token = value;
                }

            }
        }

        /// <summary>
        /// Because the setter never keeps a blank value, a non-null token here is always non-blank.
        /// </summary>
        public bool IsLoggedIn => Token != null;

        /// <summary>
        /// Outgoing property names are camelCased, so NamePassword is sent as name and password;
        /// incoming names match in any case.
        /// </summary>
        private readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true };

        public API(string baseAddress)
        {
            // The client must exist before Token is assigned, because the setter writes to its
            // default headers.
            http = new HttpClient { BaseAddress = new Uri(baseAddress) };
            Token = SettingsStorage.Token;
        }

        public void Logout() => Token = null;

        public async Task<string> Login(NamePassword namePassword)
        {
            // The body is parsed before the status is checked, so both success and failure replies
            // must carry a JSON message.
            var result = await http.PostAsJsonAsync("login", namePassword, jsonOptions);
            var s = await result.Content.ReadFromJsonAsync<MessageWithToken>(jsonOptions);
            if (result.IsSuccessStatusCode)
            {
                // Assigning Token also persists it and sets the Bearer header, so every later
                // request is authenticated.
                Token = s.Token;
                return s.Msg;
            }
            else
                throw new Exception(s.Msg);
        }

        public async Task<string> Register(NamePassword namePassword)
        {
            // Unlike Login, this leaves Token unchanged.
            var result = await http.PostAsJsonAsync("register", namePassword, jsonOptions);
            var s = await result.Content.ReadFromJsonAsync<Message>(jsonOptions);
            if (result.IsSuccessStatusCode)
                return s.Msg;
            else
                throw new Exception(s.Msg);
        }

        public async Task<User> GetCurrentUser()
        { 
            // With no token, null is returned and no request is made.
            if (IsLoggedIn)  {
                var result = await http.GetAsync("me");
                // A 401 clears the token, including the stored copy, so IsLoggedIn becomes false
                // before the exception reaches the caller.
                if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Token = null;
                    throw new Exception("You have been logged out, your token may have expired.");
                }
                return await result.Content.ReadFromJsonAsync<User>();
            }
            else
                return null;
        }

        /// <summary>
        /// The hot listing is the bare posts route; offset 20 requests posts?offset=20.
        /// GetFromJsonAsync throws on a non-success status.
        /// </summary>
        public async Task<PostPage> GetHotPostPage(int offset) => await http.GetFromJsonAsync<PostPage>($"posts?offset={offset}", jsonOptions);

        public async Task<PostPage> GetNewPostPage(int offset) => await http.GetFromJsonAsync<PostPage>($"posts/new?offset={offset}", jsonOptions);

        public async Task<PostPage> GetTopPostPage(int offset) => await http.GetFromJsonAsync<PostPage>($"posts/top?offset={offset}", jsonOptions);

        public async Task<PostWithComments> GetPostDetails(int id) => await http.GetFromJsonAsync<PostWithComments>($"posts/{id}", jsonOptions);

        public async Task<string> SubmitPost(PostContents post)
        {
            var result = await http.PostAsJsonAsync("posts", post, jsonOptions);
            var s = await result.Content.ReadFromJsonAsync<Message>(jsonOptions);
            if (result.IsSuccessStatusCode)
                return s.Msg;
            else
                throw new Exception(s.Msg);
        }

        public async Task<string> EditPost(int id, PostContents post)
        {
            var result = await http.PutAsJsonAsync($"posts/{id}", post, jsonOptions);
            var s = await result.Content.ReadFromJsonAsync<Message>(jsonOptions);
            if (result.IsSuccessStatusCode)
                return s.Msg;
            else
                throw new Exception(s.Msg);
        }

        /// <summary>
        /// No request body is sent and no reply is read; EnsureSuccessStatusCode throws on any
        /// non-2xx status.
        /// </summary>
        public async Task UpvotePost(int id) => (await http.PostAsync($"postVote/{id}", null)).EnsureSuccessStatusCode();

        public async Task UpvoteComment(int id) => (await http.PostAsync($"commentVote/{id}", null)).EnsureSuccessStatusCode();

        public async Task<string> TopComment(int postId, string text)
        {
            // A null naming policy keeps the anonymous type's PascalCase names, so postId 5 and
            // text "hi" are sent as {"PostId":5,"Text":"hi"}; the reply still uses jsonOptions.
            var result = await http.PostAsJsonAsync("topComment", new { PostId = postId, Text = text }, new JsonSerializerOptions { PropertyNamingPolicy = null });
            var s = await result.Content.ReadFromJsonAsync<Message>(jsonOptions);
            if (result.IsSuccessStatusCode)
                return s.Msg;
            else
                throw new Exception(s.Msg);
        }

        public async Task<string> ChildComment(int parentId, string text)
        {
            // The same PascalCase payload, with the parent comment's id as ParentCommentId.
            var result = await http.PostAsJsonAsync("childComment", new { ParentCommentId = parentId, Text = text }, new JsonSerializerOptions { PropertyNamingPolicy = null });
            var s = await result.Content.ReadFromJsonAsync<Message>(jsonOptions);
            if (result.IsSuccessStatusCode)
                return s.Msg;
            else
                throw new Exception(s.Msg);
        }

        public async Task<string> EditComment(int id, string text)
        {
            // The anonymous member is already named text, so the camelCase policy sends
            // {"text":...}.
            var result = await http.PutAsJsonAsync($"comments/{id}", new { text }, jsonOptions);
            var s = await result.Content.ReadFromJsonAsync<Message>(jsonOptions);
            if (result.IsSuccessStatusCode)
                return s.Msg;
            else
                throw new Exception(s.Msg);
        }

        public async Task<string> DeletePost(int id)
        {
            // No body is sent, but a Message body is still expected in the reply.
            var result = await http.DeleteAsync($"posts/{id}");
            var s = await result.Content.ReadFromJsonAsync<Message>(jsonOptions);
            if (result.IsSuccessStatusCode)
                return s.Msg;
            else
                throw new Exception(s.Msg);
        }

        public async Task<string> DeleteComment(int id)
        {
            var result = await http.DeleteAsync($"comments/{id}");
            var s = await result.Content.ReadFromJsonAsync<Message>(jsonOptions);
            if (result.IsSuccessStatusCode)
                return s.Msg;
            else
                throw new Exception(s.Msg);
        }
    }



    /// <summary>
    /// Bound to the server's message field in any casing; the text is returned on success or thrown
    /// on failure.
    /// </summary>
    public class Message
    {
        public string Msg { get; set; }
    }

    /// <summary>
    /// Only Login reads this type; its Token becomes the session token.
    /// </summary>
    public class MessageWithToken : Message
    {
        public string Token { get; set; }
    }

    public class NamePassword
    {
        public NamePassword(string name, string password)
        {
            Name = name;
            Password = password;
        }
        public string Name { get; set; }
        public string Password { get; set; }
    }
}
