// Stand-in for the loaded game's IL2CPP runtime: a small in-process runtime holding the two
// native classes of UniTask.dll that 002_CompilerServices wraps, as the wrappers look them up
// (assembly, namespace and name; fields by name at an offset; methods by metadata token; nested
// static-array types). Objects live in unmanaged memory: a class pointer and a monitor word, then
// the fields. The static fields are the game's hidden data: held here as zeroed blocks of the size
// their type names give, never filled or decoded.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Il2CppInterop.Runtime.Runtime
{
    public static unsafe class InProcessRuntime
    {
        const int HeaderSize = 16;
        sealed class Class
        {
            public string Assembly, Namespace, Name; public int InstanceSize = HeaderSize, ValueSize; public bool Initialized;
            public readonly Dictionary<string, IntPtr> Fields = new Dictionary<string, IntPtr>(), Nested = new Dictionary<string, IntPtr>();
            public readonly Dictionary<int, IntPtr> Methods = new Dictionary<int, IntPtr>();
        }
        sealed class Field { public IntPtr Owner, StaticData; public uint Offset; public int StaticSize; }
        delegate IntPtr Body(IntPtr self, void** args);
        sealed class Method { public IntPtr Owner; public bool Instance; public Body Body; }

        static readonly Dictionary<IntPtr, Class> classes = new Dictionary<IntPtr, Class>();
        static readonly Dictionary<IntPtr, Field> fields = new Dictionary<IntPtr, Field>();
        static readonly Dictionary<IntPtr, Method> methods = new Dictionary<IntPtr, Method>();
        static readonly Dictionary<IntPtr, string> typeNames = new Dictionary<IntPtr, string>(), messages = new Dictionary<IntPtr, string>();
        static readonly IntPtr typeClass, exceptionClass;

        static IntPtr Handle() => Marshal.AllocHGlobal(1);
        static IntPtr AddClass(string assembly, string ns, string name)
        {
            var h = Handle(); classes[h] = new Class { Assembly = assembly, Namespace = ns, Name = name }; return h;
        }
        static void AddInstanceField(IntPtr klass, string name)
        {
            var c = classes[klass]; var h = Handle();
            fields[h] = new Field { Owner = klass, Offset = (uint)c.InstanceSize }; c.InstanceSize += IntPtr.Size; c.Fields[name] = h;
        }
        static void AddStaticField(IntPtr klass, string name, IntPtr type)
        {
            var h = Handle(); fields[h] = new Field { Owner = klass, StaticSize = classes[type].ValueSize }; classes[klass].Fields[name] = h;
        }
        /// <summary>A nested value type whose size is the number its name ends with, as __StaticArrayInitTypeSize=N says.</summary>
        static IntPtr AddStaticArrayType(IntPtr outer, string name)
        {
            var h = AddClass(classes[outer].Assembly, "", name); classes[h].ValueSize = int.Parse(name.Substring(name.IndexOf('=') + 1));
            classes[outer].Nested[name] = h; return h;
        }
        static void AddMethod(IntPtr klass, int token, bool instance, Body body) { var h = Handle(); methods[h] = new Method { Owner = klass, Instance = instance, Body = body }; classes[klass].Methods[token] = h; }

        static InProcessRuntime()
        {
            typeClass = AddClass("mscorlib.dll", "System", "Type");
            exceptionClass = AddClass("mscorlib.dll", "System", "NullReferenceException");
            var attribute = AddClass("UniTask.dll", "System.Runtime.CompilerServices", "AsyncMethodBuilderAttribute");
            AddInstanceField(attribute, "<BuilderType>k__BackingField");
            uint backing = fields[classes[attribute].Fields["<BuilderType>k__BackingField"]].Offset;
            AddMethod(attribute, 100663299, true, (self, args) => *(IntPtr*)((byte*)self + backing));
            // A reference-type argument stands in the argument array itself, as the runtime passes objects.
            AddMethod(attribute, 100663300, true, (self, args) => { *(IntPtr*)((byte*)self + backing) = (IntPtr)args[0]; return IntPtr.Zero; });
            var details = AddClass("UniTask.dll", "", "<PrivateImplementationDetails>");
            AddStaticField(details, "689B42C8B857427CBC96A6DF5E5517F50A2990C10F1DE21F87FADC97DC78D220", AddStaticArrayType(details, "__StaticArrayInitTypeSize=7260"));
            AddStaticField(details, "DDCC1690670E0B68081CC16B9910D3D353912AA38EEC2918A8579FF81B9E4818", AddStaticArrayType(details, "__StaticArrayInitTypeSize=37377"));
        }

        public static IntPtr FindClass(string assembly, string ns, string name)
        {
            foreach (var pair in classes) if (pair.Value.Assembly == assembly && pair.Value.Namespace == ns && pair.Value.Name == name) return pair.Key;
            return IntPtr.Zero;
        }
        static Class ClassOf(IntPtr klass) => classes.TryGetValue(klass, out var c) ? c : throw new ArgumentException("Not a class of this runtime.", nameof(klass));
        public static IntPtr FindField(IntPtr klass, string name) => ClassOf(klass).Fields.TryGetValue(name, out var f) ? f : IntPtr.Zero;
        public static IntPtr FindMethod(IntPtr klass, int token) => ClassOf(klass).Methods.TryGetValue(token, out var m) ? m : IntPtr.Zero;
        public static IntPtr FindNested(IntPtr klass, string name) => ClassOf(klass).Nested.TryGetValue(name, out var n) ? n : IntPtr.Zero;
        /// <summary>Runs once per class: its static fields get their zeroed storage.</summary>
        public static void InitClass(IntPtr klass)
        {
            var c = ClassOf(klass); if (c.Initialized) return; c.Initialized = true;
            foreach (var h in c.Fields.Values)
            {
                var f = fields[h]; if (f.StaticSize == 0) continue;
                f.StaticData = Marshal.AllocHGlobal(f.StaticSize); new Span<byte>((void*)f.StaticData, f.StaticSize).Clear();
            }
        }
        public static IntPtr NewObject(IntPtr klass)
        {
            var c = ClassOf(klass); var o = Marshal.AllocHGlobal(c.InstanceSize);
            new Span<byte>((void*)o, c.InstanceSize).Clear(); *(IntPtr*)o = klass; return o;
        }
        public static uint FieldOffset(IntPtr field) => fields.TryGetValue(field, out var f) ? f.Offset : throw new ArgumentException("Not a field of this runtime.", nameof(field));
        public static void StaticValue(IntPtr field, void* value)
        {
            var f = fields[field]; InitClass(f.Owner);
            Buffer.MemoryCopy((void*)f.StaticData, value, f.StaticSize, f.StaticSize);
        }
        /// <summary>An instance method called on no object raises a native NullReferenceException, returned through exc.</summary>
        public static IntPtr Invoke(IntPtr method, IntPtr obj, void** args, out IntPtr exc)
        {
            exc = IntPtr.Zero;
            if (!methods.TryGetValue(method, out var m)) throw new ArgumentException("Not a method of this runtime.", nameof(method));
            if (m.Instance && obj == IntPtr.Zero)
            {
                exc = NewObject(exceptionClass); lock (messages) messages[exc] = "Object reference not set to an instance of an object.";
                return IntPtr.Zero;
            }
            return m.Body(obj, args);
        }
        /// <summary>The runtime's System.Type object for a type name; the same name gives the same object.</summary>
        public static IntPtr TypeObject(string fullName)
        {
            lock (typeNames) { foreach (var pair in typeNames) if (pair.Value == fullName) return pair.Key; var o = NewObject(typeClass); typeNames[o] = fullName; return o; }
        }
        public static string TypeName(IntPtr type) { lock (typeNames) return typeNames.TryGetValue(type, out var n) ? n : null; }
        public static string ExceptionMessage(IntPtr exception) { lock (messages) return messages.TryGetValue(exception, out var m) ? m : "Native exception."; }
    }
}
