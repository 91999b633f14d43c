using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A small helper containing fun methods.
/// </summary>
public class DotNETSerializationHelper{

    /// <summary>
    /// Checks if the type is serializable by looking at the hierarchy.
    /// </summary>
    /// <param name="type">the type to check</param>
    /// <returns>returns true if the type is serializable</returns>
    public static bool IsSerializable(Type type)
    {
        // A type is serializable only if it and every base class up to System.Object carry the
        // serializable flag; a null type gives false.
        if (type != null)
        {
            do
            {
                if (!type.IsSerializable)
                    return false;
                if (type.BaseType == null)
                    return true;
                type = type.BaseType;
            } while (type != null);
        }
        return false;
    }

    /// <summary>
    /// Checks if the type implements the <code>ICollection</code> interface.
    /// </summary>
    /// <param name="type">the type to check</param>
    /// <returns>true if the type is of the given interface</returns>
    public static bool IsCollection(Type type)
    {
        // Looks the interface up by its simple name only, so any interface named ICollection
        // matches; a type with only the generic ICollection`1 does not.
        return type.GetInterface(typeof(ICollection).Name) != null;
    }
}
