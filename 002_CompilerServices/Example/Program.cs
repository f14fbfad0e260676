// The caller's part, as code loaded into the running game uses the wrappers: an
// AsyncMethodBuilderAttribute made from a builder type, its BuilderType and backing field read,
// the field written and read back, and both hidden static fields read (their sizes only). The
// runtime here is the stand-in in stubs/Il2CppInterop.
using System;
using Unsafe = System.Runtime.CompilerServices.Unsafe;
using Il2CppInterop.Runtime.Runtime;
using Il2CppSystem.Runtime.CompilerServices;

static class Program
{
    static string Name(Il2CppSystem.Type type) => type == null ? "(null)" : type.FullName;
    static void Main()
    {
        var given = new Il2CppSystem.Type(InProcessRuntime.TypeObject("Cysharp.Threading.Tasks.CompilerServices.AsyncUniTaskMethodBuilder"));
        var attribute = new AsyncMethodBuilderAttribute(given);
        Console.WriteLine("BuilderType: " + Name(attribute.BuilderType));
        Console.WriteLine("backing field: " + Name(attribute._BuilderType_k__BackingField));
        attribute._BuilderType_k__BackingField = new Il2CppSystem.Type(InProcessRuntime.TypeObject("Cysharp.Threading.Tasks.CompilerServices.AsyncUniTaskVoidMethodBuilder"));
        Console.WriteLine("BuilderType after writing the field: " + Name(attribute.BuilderType));
        Console.WriteLine("BuilderType made from null: " + Name(new AsyncMethodBuilderAttribute((Il2CppSystem.Type)null).BuilderType));
        var first = _PrivateImplementationDetails_._689B42C8B857427CBC96A6DF5E5517F50A2990C10F1DE21F87FADC97DC78D220;
        var second = _PrivateImplementationDetails_.DDCC1690670E0B68081CC16B9910D3D353912AA38EEC2918A8579FF81B9E4818;
        Console.WriteLine("static field 689B42C8...: " + Unsafe.SizeOf<_PrivateImplementationDetails_.ValueTypeNPrivateSealed0>() + " bytes");
        Console.WriteLine("static field DDCC1690...: " + Unsafe.SizeOf<_PrivateImplementationDetails_.ValueTypeNPrivateSealed1>() + " bytes");
    }
}
