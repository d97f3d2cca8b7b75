using System.Text;

namespace ComLib.DataPoint
{
    /// <summary>
    /// A null-terminated byte string (UTF-8); the value ends at the first zero byte.
    /// </summary>
    public class DataPointString : DataPointBase
    {
        public DataPointString(IDataPointDefinition definition, byte? instance) : base(definition, instance, 1)
        {
        }

        public string Value
        {
            get
            {
                var length = System.Array.IndexOf(Data, (byte)0);
                return Encoding.UTF8.GetString(Data, 0, length < 0 ? Data.Length : length);
            }
            set
            {
                var text = Encoding.UTF8.GetBytes(value ?? "");
                var data = new byte[text.Length + 1];
                System.Array.Copy(text, data, text.Length);
                Data = data;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} = \"{1}\"", Address, Value);
        }
    }
}
