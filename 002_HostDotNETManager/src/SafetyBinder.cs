using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
/// This binder ensures that only allowed serializable types can be deserialized.
/// </summary>
public class SafetyBinder : SerializationBinder
{
    private List<Type> allowedTypes;

    /// <summary>
    /// Constructs a new <code>SafetyBinder</code>.
    /// </summary>
    /// <param name="allowedTypes">a list of classes that are allowed to be deserialized</param>
    public SafetyBinder(List<Type> allowedTypes)
    {
        this.allowedTypes = allowedTypes;
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
        // Type.GetType returns null for a name it cannot resolve.
        Type type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
        // A type that is not allowed is refused only when it is serializable along its whole base
        // chain; a null list lets every type through.
        if (allowedTypes?.Contains(type) == false
            && DotNETSerializationHelper.IsSerializable(type))
        throw new Exception();
        return type;
    }
}
