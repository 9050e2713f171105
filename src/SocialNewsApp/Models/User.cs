using System.Security.Cryptography;
using System.Text;

namespace SocialNewsApp.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Points { get; set; }

        /// <summary>
        /// SVG identicon: a mirrored 5x5 pattern and its colour, both taken from a hash of the name,
        /// so the same name draws the same picture on every run.
        /// </summary>
        public string Avatar
        {
            get
            {
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Name ?? ""));
                var svg = new StringBuilder($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"25\" height=\"25\" viewBox=\"0 0 5 5\"><g fill=\"#{hash[0]:x2}{hash[1]:x2}{hash[2]:x2}\">");
                for (int i = 0; i < 15; i++)
                    if (hash[3 + i] % 2 == 1)
                    {
                        int x = i % 3, y = i / 3;
                        svg.Append($"<rect x=\"{x}\" y=\"{y}\" width=\"1\" height=\"1\"/><rect x=\"{4 - x}\" y=\"{y}\" width=\"1\" height=\"1\"/>");
                    }
                return svg.Append("</g></svg>").ToString();
            }
        }
    }
}
