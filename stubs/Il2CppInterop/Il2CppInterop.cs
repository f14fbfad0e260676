// Stand-in for the Il2CppInterop runtime API and the Il2CppSystem base types that the
// 002_CompilerServices wrappers call, over InProcessRuntime: a small in-process runtime that
// stands in for the loaded game's IL2CPP runtime (it is not a real IL2CPP runtime).
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.Runtime;

namespace Il2CppInterop.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class CallerCount : Attribute { public int Count { get; } public CallerCount(int count) { Count = count; } }
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class CachedScanResults : Attribute
    {
        public int RefRangeStart, RefRangeEnd, XrefRangeStart, XrefRangeEnd;
        public long MetadataInitTokenRva, MetadataInitFlagRva;
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class ObfuscatedName : Attribute { public string ObfuscatedName_ { get; } public ObfuscatedName(string obfuscatedName) { ObfuscatedName_ = obfuscatedName; } }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>A managed wrapper around a native object pointer.</summary>
    public class Il2CppObjectBase
    {
        public IntPtr Pointer { get; }
        public Il2CppObjectBase(IntPtr pointer) { Pointer = pointer; }
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppClassPointerStore<T> { public static IntPtr NativeClassPtr; }

    /// <summary>One managed wrapper per native pointer, made through the wrapper's pointer constructor.</summary>
    public static class Il2CppObjectPool
    {
        static readonly Dictionary<IntPtr, WeakReference<Il2CppObjectBase>> pool = new Dictionary<IntPtr, WeakReference<Il2CppObjectBase>>();
        public static T Get<T>(IntPtr pointer) where T : Il2CppObjectBase
        {
            if (pointer == IntPtr.Zero) return null;
            lock (pool)
            {
                if (pool.TryGetValue(pointer, out var weak) && weak.TryGetTarget(out var known) && known is T typed) return typed;
                var made = (T)Activator.CreateInstance(typeof(T), pointer);
                pool[pointer] = new WeakReference<Il2CppObjectBase>(made);
                return made;
            }
        }
    }

    public sealed class Il2CppException : Exception
    {
        public IntPtr NativeException { get; }
        public Il2CppException(IntPtr exception) : base(InProcessRuntime.ExceptionMessage(exception)) { NativeException = exception; }
        /// <summary>Throws the native exception that a runtime call reported, if any.</summary>
        public static void RaiseExceptionIfNecessary(IntPtr returnedException) { if (returnedException != IntPtr.Zero) throw new Il2CppException(returnedException); }
    }

    /// <summary>The runtime's exported functions, answered by InProcessRuntime.</summary>
    public static unsafe class IL2CPP
    {
        public static IntPtr GetIl2CppClass(string assemblyName, string namespaze, string className) => InProcessRuntime.FindClass(assemblyName, namespaze, className);
        public static IntPtr GetIl2CppField(IntPtr clazz, string fieldName) => InProcessRuntime.FindField(clazz, fieldName);
        public static IntPtr GetIl2CppMethodByToken(IntPtr clazz, int token) => InProcessRuntime.FindMethod(clazz, token);
        public static IntPtr GetIl2CppNestedType(IntPtr enclosingType, string nestedTypeName) => InProcessRuntime.FindNested(enclosingType, nestedTypeName);
        public static void il2cpp_runtime_class_init(IntPtr klass) => InProcessRuntime.InitClass(klass);
        public static IntPtr il2cpp_object_new(IntPtr klass) => InProcessRuntime.NewObject(klass);
        public static IntPtr il2cpp_runtime_invoke(IntPtr method, IntPtr obj, void** param, out IntPtr exc) => InProcessRuntime.Invoke(method, obj, param, out exc);
        public static uint il2cpp_field_get_offset(IntPtr field) => InProcessRuntime.FieldOffset(field);
        /// <summary>
        /// This stub only stores the pointer in the field; the IL2CPP function also applies the
        /// garbage collector's write barrier.
        /// </summary>
        public static void il2cpp_gc_wbarrier_set_field(IntPtr obj, IntPtr targetAddress, IntPtr gcObj) => *(IntPtr*)targetAddress = gcObj;
        public static void il2cpp_field_static_get_value(IntPtr field, void* value) => InProcessRuntime.StaticValue(field, value);
        public static IntPtr Il2CppObjectBaseToPtr(Il2CppObjectBase obj) => obj?.Pointer ?? IntPtr.Zero;
        public static IntPtr Il2CppObjectBaseToPtrNotNull(Il2CppObjectBase obj)
        {
            if (obj == null || obj.Pointer == IntPtr.Zero) throw new NullReferenceException("The wrapper has no native object.");
            return obj.Pointer;
        }
    }
}

namespace Il2CppSystem
{
    public class Object : Il2CppObjectBase { public Object(IntPtr pointer) : base(pointer) { } }
    public class Attribute : Object { public Attribute(IntPtr pointer) : base(pointer) { } }
    /// <summary>A runtime type object; FullName is read from the runtime.</summary>
    public class Type : Object
    {
        public Type(IntPtr pointer) : base(pointer) { }
        public string FullName => InProcessRuntime.TypeName(Pointer);
    }
}
