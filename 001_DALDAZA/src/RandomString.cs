using System.Text;
using System.Security.Cryptography;

namespace DALDAZA
{
    /// <summary>
    /// A class for generating random strings.
    /// </summary>
    public class RandomString
    {
        private RandomNumberGenerator _random;

        /// <summary>
        /// Initializes a new instance of the Randomstring class.
        /// </summary>
        public RandomString()
        {
            _random = RandomNumberGenerator.Create();
        }

        /// <summary>
        /// Generates a random character.
        /// </summary>
        /// <returns></returns>
        public string GetChar()
        {
            // 234 is 9 × 26, so rejecting bytes from 234 upward gives each letter A–Z exactly nine
            // byte values. For example, byte 27 gives 'B'.
            byte[] buffer = new byte[1];
            do
            {
                _random.GetBytes(buffer);
            } while (buffer[0] >= 234);
            return ((char)(65 + buffer[0] % 26)).ToString();//losowo z zakresu 65-90 - czyli pomiedzy 65 a 90
        }

        /// <summary>
        /// Generates a random string of a given length.
        /// </summary>
        /// <param name="length">Length of the random string to generate.</param>
        /// <returns>Random string with length of <c>length</c>.</returns>
        public string GetString(int length)
        {
            StringBuilder _builder = new StringBuilder();

            // A length of zero or less returns an empty string.
            for (int i = 0; i < length; i++)
            {
                _builder.Append(GetChar());
            }

            return _builder.ToString();
        }
    }
}
