namespace DALDAZA
{
    /// <summary>
    /// A pair of values, e.g. an account's name and full name.
    /// </summary>
    public class Dictionary
    {
        /// <summary>
        /// First value
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Second value
        /// </summary>
        public string Value { get; set; }

        public Dictionary(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
