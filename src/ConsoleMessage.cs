/*
 * Network message carrying one line of console text, written after the base payload and read back
 * in the same order.
 */
using Mirror;

public class ConsoleMessage : MessageBase
{
    public string message;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WriteString(message);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        message = reader.ReadString();
    }
}
