using UnityEngine;

using Mirror;

public class DebugMessage : MessageBase
{
    public string message;
    public short c;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WriteString(message);
        writer.WriteInt16(c);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        message = reader.ReadString();
        c = reader.ReadInt16();
    }
}
