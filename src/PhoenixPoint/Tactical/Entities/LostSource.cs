/*
 * Serialisable wrapper holding a source object. The public constructor rejects null with
 * ArgumentNullException, so an instance created through it always has a source.
 */
using System;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities;

[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn, Embedded = false)]
public class LostSource
{
    public object Source { get; private set; }

    private LostSource()
    {
    }

    public LostSource(object source)
    {
        if (source == null)
        {
            throw new ArgumentNullException();
        }

        Source = source;
    }

    public override string ToString()
    {
        return "LostSource: " + Source;
    }
}
