/*
 * Wraps a native attribute class that records a builder type, so managed code can create it and
 * read that type through the IL2CPP runtime. The static constructor finds the class by assembly,
 * namespace and name, then caches handles for one field and two methods; every other member uses
 * those handles. The property and the Type constructor call native methods through
 * il2cpp_runtime_invoke and rethrow any native exception, while the backing-field property reads
 * and writes the field's memory directly. A zero native pointer maps to C# null in each getter.
 */
using System;
using Il2CppInterop.Common.Attributes;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.Runtime;

namespace Il2CppSystem.Runtime.CompilerServices
{
	public sealed class AsyncMethodBuilderAttribute : Il2CppSystem.Attribute
	{
		private static readonly IntPtr NativeFieldInfoPtr__BuilderType_k__BackingField;

		private static readonly IntPtr NativeMethodInfoPtr_get_BuilderType_Public_get_Type_0;

		private static readonly IntPtr NativeMethodInfoPtr__ctor_Public_Void_Type_0;

		static AsyncMethodBuilderAttribute()
		{
			Il2CppClassPointerStore<AsyncMethodBuilderAttribute>.NativeClassPtr = IL2CPP.GetIl2CppClass("UniTask.dll", "System.Runtime.CompilerServices", "AsyncMethodBuilderAttribute");
			// The class pointer must be stored first, since the init call and every lookup below
			// take it.
			IL2CPP.il2cpp_runtime_class_init(Il2CppClassPointerStore<AsyncMethodBuilderAttribute>.NativeClassPtr);
			AsyncMethodBuilderAttribute.NativeFieldInfoPtr__BuilderType_k__BackingField = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<AsyncMethodBuilderAttribute>.NativeClassPtr, "<BuilderType>k__BackingField");
			// The two methods are found by metadata token rather than by name.
			AsyncMethodBuilderAttribute.NativeMethodInfoPtr_get_BuilderType_Public_get_Type_0 = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<AsyncMethodBuilderAttribute>.NativeClassPtr, 100663299);
			AsyncMethodBuilderAttribute.NativeMethodInfoPtr__ctor_Public_Void_Type_0 = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<AsyncMethodBuilderAttribute>.NativeClassPtr, 100663300);
		}

		public unsafe Type BuilderType
		{
			[CallerCount(18)]
			[CachedScanResults(RefRangeStart = 5, RefRangeEnd = 23, XrefRangeStart = 5, XrefRangeEnd = 23, MetadataInitTokenRva = 0L, MetadataInitFlagRva = 0L)]
			get
			{
				IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
				IntPtr exception;
				IntPtr methodResult = IL2CPP.il2cpp_runtime_invoke(
					AsyncMethodBuilderAttribute.NativeMethodInfoPtr_get_BuilderType_Public_get_Type_0,
					IL2CPP.Il2CppObjectBaseToPtrNotNull(this),
					null,
					out exception);
				Il2CppException.RaiseExceptionIfNecessary(exception);
				Type result;
				// A zero result means the native getter returned null, which becomes C# null
				// instead of a pooled wrapper.
				if (methodResult == IntPtr.Zero)
				{
					result = null;
				}
				else
				{
					result = Il2CppObjectPool.Get<Type>(methodResult);
				}
				return result;
			}
		}

		[CallerCount(103)]
		[CachedScanResults(RefRangeStart = 334, RefRangeEnd = 437, XrefRangeStart = 334, XrefRangeEnd = 437, MetadataInitTokenRva = 0L, MetadataInitFlagRva = 0L)]
		public unsafe AsyncMethodBuilderAttribute(Type builderType) : this(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<AsyncMethodBuilderAttribute>.NativeClassPtr))
		{
			// The non-NotNull conversion lets a null builderType pass as a zero pointer. Its
			// address serves as a one-element argument array.
			IntPtr value = IL2CPP.Il2CppObjectBaseToPtr(builderType);
			IntPtr exception;
			IL2CPP.il2cpp_runtime_invoke(
				AsyncMethodBuilderAttribute.NativeMethodInfoPtr__ctor_Public_Void_Type_0,
				IL2CPP.Il2CppObjectBaseToPtrNotNull(this),
				(void**)(&value),
				out exception);
			Il2CppException.RaiseExceptionIfNecessary(exception);
		}

		/// <summary>
		/// Wraps an existing native object without running any native constructor.
		/// </summary>
		public AsyncMethodBuilderAttribute(IntPtr pointer) : base(pointer)
		{
		}

		public unsafe Il2CppSystem.Type _BuilderType_k__BackingField
		{
			get
			{
				// The field's address is the object's base pointer plus the field offset from the
				// runtime.
				IntPtr fieldAddress = (IntPtr)((byte*)IL2CPP.Il2CppObjectBaseToPtrNotNull(this) + (int)IL2CPP.il2cpp_field_get_offset(AsyncMethodBuilderAttribute.NativeFieldInfoPtr__BuilderType_k__BackingField));
				IntPtr managedResult = *(IntPtr*)fieldAddress;
				Il2CppSystem.Type result;
				if (managedResult == IntPtr.Zero)
				{
					result = null;
				}
				else
				{
					result = Il2CppObjectPool.Get<Il2CppSystem.Type>(managedResult);
				}
				return result;
			}
			set
			{
				IntPtr objectPointer = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
				// Stores through the garbage collector's write barrier, so the collector learns of
				// the new reference.
				IL2CPP.il2cpp_gc_wbarrier_set_field(
					objectPointer,
					(IntPtr)((byte*)objectPointer + (int)IL2CPP.il2cpp_field_get_offset(AsyncMethodBuilderAttribute.NativeFieldInfoPtr__BuilderType_k__BackingField)),
					IL2CPP.Il2CppObjectBaseToPtr(value));
			}
		}
	}
}
