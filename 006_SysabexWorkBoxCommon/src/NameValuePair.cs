namespace Sysabex.WorkBox.Common
{
    /// <summary>A box function's argument: its name and value.</summary>
    public class NameValuePair
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
