/*
 * Reply shown on the client, holding text and a color code that CommandParser sets from
 * ConsoleColor. The two fields are written and read in the same order.
 */
using UnityEngine;

using Mirror;

public class DebugMessage : MessageBase
{
    public string message;
    public short color;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WriteString(message);
        writer.WriteInt16(color);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        message = reader.ReadString();
        color = reader.ReadInt16();
    }
}
