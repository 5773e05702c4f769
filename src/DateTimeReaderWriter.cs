/*
 * Mirror extensions that send a DateTime as its 64-bit tick count. Kind is not sent, so the value
 * reads back as Unspecified.
 */
using System;
using Mirror;

public static class DateTimeReaderWriter
{
    public static void WriteDateTime(this NetworkWriter writer, DateTime dateTime)
    {
        writer.WriteInt64(dateTime.Ticks);
    }

    public static DateTime ReadDateTime(this NetworkReader reader)
    {
        return new DateTime(reader.ReadInt64());
    }
}
