/*
 * Checks the serialization helpers, the exception that carries two exceptions, and the unload
 * hook. The binder and helper tests use small nested types: one allowed, one not, and a
 * serializable class on a non-serializable base. The unload test registers handlers inside a
 * second AppDomain and watches the order they fire through a recorder that stays in this domain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using HostDotNETManager;
using Xunit;

public class SerializationAndUnloadTests
{
    [Serializable]
    public class Allowed
    {
        public int Value;
    }

    [Serializable]
    public class NotAllowed
    {
    }

    public class NotSerializableBase
    {
    }

    [Serializable]
    public class SerializableOnANotSerializableBase : NotSerializableBase
    {
    }

    static MemoryStream Serialized(object value)
    {
        var stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, value);
        // Rewinds the stream so Deserialize reads from the start instead of hitting its end.
        stream.Position = 0;
        return stream;
    }

    [Fact]
    public void SafetyBinderLetsOnlyAllowedTypesThrough()
    {
        // The binder is consulted for each type in the stream, and only Allowed is on its list.
        var formatter = new BinaryFormatter { Binder = new SafetyBinder(new List<Type> { typeof(Allowed) }) };

        Assert.Equal(5, ((Allowed)formatter.Deserialize(Serialized(new Allowed { Value = 5 }))).Value);
        // ThrowsAny, because the test does not pin which exception a rejected type raises.
        Assert.ThrowsAny<Exception>(() => formatter.Deserialize(Serialized(new NotAllowed())));
    }

    [Fact]
    public void SerializationHelperTellsSerializableTypesAndCollections()
    {
        Assert.True(DotNETSerializationHelper.IsSerializable(typeof(Allowed)));
        // A serializable class on a base without the attribute is expected to count as not
        // serializable.
        Assert.False(DotNETSerializationHelper.IsSerializable(typeof(SerializableOnANotSerializableBase)));
        Assert.True(DotNETSerializationHelper.IsCollection(typeof(ArrayList)));
        Assert.False(DotNETSerializationHelper.IsCollection(typeof(Allowed)));
    }

    [Fact]
    public void HandlerExceptionReportsBothExceptionsAndKeepsTheNestedOneWhenSerialized()
    {
        var exception = new ModuleLoadExceptionHandlerException("load failed", new InvalidOperationException("primary"), new ArgumentException("nested"));

        string text = exception.ToString();
        Assert.Contains("--- Start of primary exception ---\nSystem.InvalidOperationException: primary\n--- End of primary exception ---", text);
        Assert.Contains("--- Start of nested exception ---\nSystem.ArgumentException: nested\n--- End of nested exception ---", text);
        // The round trip must keep NestedException, not only the message and the primary inner
        // exception.
        var copy = (ModuleLoadExceptionHandlerException)new BinaryFormatter().Deserialize(Serialized(exception));
        Assert.Equal("nested", copy.NestedException.Message);
    }

    /// <summary>
    /// MarshalByRefObject lets the other domain call back into this very instance through a proxy
    /// instead of getting a copy.
    /// </summary>
    public class Recorder : MarshalByRefObject
    {
        public List<string> Calls = new List<string>();

        public void Add(string call)
        {
            Calls.Add(call);
        }
    }

    static void RegisterHandlers()
    {
        var recorder = (Recorder)AppDomain.CurrentDomain.GetData("recorder");
        ModuleUninitializer._ModuleUninitializer.AddHandler((sender, e) => recorder.Add("first"));
        ModuleUninitializer._ModuleUninitializer.AddHandler((sender, e) => recorder.Add("second"));
    }

    [Fact]
    public void UninitializerRunsHandlersNewestFirstWhenTheDomainUnloads()
    {
        var recorder = new Recorder();
        AppDomain domain = AppDomain.CreateDomain("uninitializer", null, AppDomain.CurrentDomain.SetupInformation);
        domain.SetData("recorder", recorder);

        // DoCallBack needs a static method; it runs in the new domain and takes the recorder from
        // that domain's data.
        domain.DoCallBack(RegisterHandlers);
        // Registering alone must call no handler; they run only when the domain unloads.
        Assert.Empty(recorder.Calls);
        AppDomain.Unload(domain);

        // First was added before second, so the expected order shows handlers running newest
        // first.
        Assert.Equal(new[] { "second", "first" }, recorder.Calls);
    }
}
