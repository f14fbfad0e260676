/*
 * Exposes two static fields of a native class, each read as a fixed-size block of bytes with no
 * visible fields. The static constructor finds the class and caches the handle of each field. Each
 * getter copies the field's current value into a local struct and returns that copy by value. The
 * nested structs look up their own native types as nested types of the outer class pointer.
 */
using System;
using System.Runtime.InteropServices;
using Il2CppInterop.Common.Attributes;
using Il2CppInterop.Runtime;

[ObfuscatedName("<PrivateImplementationDetails>")]
public sealed class _PrivateImplementationDetails_ : Il2CppSystem.Object
{
	private static readonly IntPtr NativeFieldInfoPtr__689B42C8B857427CBC96A6DF5E5517F50A2990C10F1DE21F87FADC97DC78D220;

	private static readonly IntPtr NativeFieldInfoPtr_DDCC1690670E0B68081CC16B9910D3D353912AA38EEC2918A8579FF81B9E4818;

	static _PrivateImplementationDetails_()
	{
		Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr = IL2CPP.GetIl2CppClass("UniTask.dll", "", "<PrivateImplementationDetails>");
		_PrivateImplementationDetails_.NativeFieldInfoPtr__689B42C8B857427CBC96A6DF5E5517F50A2990C10F1DE21F87FADC97DC78D220 = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "689B42C8B857427CBC96A6DF5E5517F50A2990C10F1DE21F87FADC97DC78D220");
		_PrivateImplementationDetails_.NativeFieldInfoPtr_DDCC1690670E0B68081CC16B9910D3D353912AA38EEC2918A8579FF81B9E4818 = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "DDCC1690670E0B68081CC16B9910D3D353912AA38EEC2918A8579FF81B9E4818");
	}

	/// <summary>
	/// Wraps an existing native object pointer.
	/// </summary>
	public _PrivateImplementationDetails_(IntPtr pointer) : base(pointer)
	{
	}

	public static unsafe _PrivateImplementationDetails_.ValueTypeNPrivateSealed0 _689B42C8B857427CBC96A6DF5E5517F50A2990C10F1DE21F87FADC97DC78D220
	{
		get
		{
			// Left unassigned because the native call fills it. That call writes the field's full
			// native size, so the declared Size of 7260 must match it.
			_PrivateImplementationDetails_.ValueTypeNPrivateSealed0 result;
			IL2CPP.il2cpp_field_static_get_value(_PrivateImplementationDetails_.NativeFieldInfoPtr__689B42C8B857427CBC96A6DF5E5517F50A2990C10F1DE21F87FADC97DC78D220, (void*)(&result));
			return result;
		}
	}

	public static unsafe _PrivateImplementationDetails_.ValueTypeNPrivateSealed1 DDCC1690670E0B68081CC16B9910D3D353912AA38EEC2918A8579FF81B9E4818
	{
		get
		{
			// Filled by the native copy in the same way, so the declared Size of 37377 must match
			// the native field.
			_PrivateImplementationDetails_.ValueTypeNPrivateSealed1 result;
			IL2CPP.il2cpp_field_static_get_value(_PrivateImplementationDetails_.NativeFieldInfoPtr_DDCC1690670E0B68081CC16B9910D3D353912AA38EEC2918A8579FF81B9E4818, (void*)(&result));
			return result;
		}
	}

	/// <summary>
	/// Explicit layout with no declared fields: the data stays opaque, but the size that the native
	/// type name gives is declared, so a static value copied into the struct fits.
	/// </summary>
	[ObfuscatedName("<PrivateImplementationDetails>+__StaticArrayInitTypeSize=7260")]
	[StructLayout(LayoutKind.Explicit, Size = 7260)]
	public struct ValueTypeNPrivateSealed0
	{
		static ValueTypeNPrivateSealed0()
		{
			// Reads the outer class pointer, which the outer static constructor sets, and finds
			// the nested type by its name.
			Il2CppClassPointerStore<_PrivateImplementationDetails_.ValueTypeNPrivateSealed0>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=7260");
		}
	}

	/// <summary>
	/// The same opaque layout as the struct above, sized at 37377 bytes to hold the second static
	/// value.
	/// </summary>
	[ObfuscatedName("<PrivateImplementationDetails>+__StaticArrayInitTypeSize=37377")]
	[StructLayout(LayoutKind.Explicit, Size = 37377)]
	public struct ValueTypeNPrivateSealed1
	{
		static ValueTypeNPrivateSealed1()
		{
			// Finds the second nested type under the outer class pointer in the same way.
			Il2CppClassPointerStore<_PrivateImplementationDetails_.ValueTypeNPrivateSealed1>.NativeClassPtr = IL2CPP.GetIl2CppNestedType(Il2CppClassPointerStore<_PrivateImplementationDetails_>.NativeClassPtr, "__StaticArrayInitTypeSize=37377");
		}
	}
}
