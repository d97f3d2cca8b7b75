/*
 * A frame pairs a one-byte command code with its payload bytes.
 */
namespace ComLib.Frame
{
    public interface IFrame
    {
        CommandId Id { get; set; }
        byte[] Data { get; set; }
    }
}
