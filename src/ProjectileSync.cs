/*
 * Network messages that carry projectile spawns and projectile hits. Each Serialize writes its
 * fields in a fixed order that Deserialize reads back in the same order. A field added to one
 * method must go at the same position in the other, or every later field is misread.
 */
using Mirror;
using System;
using UnityEngine;

public class ProjectileSpawnMessage : MessageBase
{
    public Guid projGUID;
    public Vector2 position;
    public float rotation;
    public Vector2 velocity;
    public bool isRecievers;
    public float timeAlive;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.WriteGuid(projGUID);
        writer.WriteVector2(position);
        writer.WriteSingle(rotation);
        writer.WriteVector2(velocity);
        writer.WriteBoolean(isRecievers);
        writer.WriteSingle(timeAlive);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        projGUID = reader.ReadGuid();
        position = reader.ReadVector2();
        rotation = reader.ReadSingle();
        velocity = reader.ReadVector2();
        isRecievers = reader.ReadBoolean();
        timeAlive = reader.ReadSingle();
    }
}

public class ProjectileDestroyMessage : MessageBase
{
    public Guid id;
    public Vector2 hitPos;
    public Vector2 hitNormal;
    /// <summary>
    /// Sent as a packed integer and cast back without any range check, so both ends need the same
    /// AudioType values.
    /// </summary>
    public Projectile.AudioType hitType;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.WriteGuid(id);
        writer.WriteVector2(hitPos);
        writer.WriteVector2(hitNormal);
        writer.WritePackedInt32((int)hitType);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        id = reader.ReadGuid();
        hitPos = reader.ReadVector2();
        hitNormal = reader.ReadVector2();
        hitType = (Projectile.AudioType)reader.ReadPackedInt32();
    }
}
