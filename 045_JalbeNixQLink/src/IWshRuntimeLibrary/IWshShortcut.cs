/*
 * Declares a COM dispatch interface for reading and writing a shortcut-style object's arguments,
 * description and target path, and for persisting it with Save. Each member is reached through
 * IDispatch by its DispId, and strings cross the boundary as BSTRs. No member has a managed body,
 * because the runtime supplies the calls.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Runtime.InteropServices.ComTypes;


namespace IWshRuntimeLibrary
{
  /// <summary>
  /// The DefaultMember attribute marks FullName, which has DispId 0, as the default property.
  /// </summary>
  [ComImport, TypeLibType((short)0x1040), DefaultMember("FullName"), Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface IWshShortcut
  {
    /// <summary>
    /// FullName is the only member without a setter.
    /// </summary>
    [DispId(0)]
    string FullName
    {
      [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.BStr)]
      get;
    }
    /// <summary>
    /// The getter and setter share DispId 0x3e8, so both reach the same dispatch property.
    /// </summary>
    [DispId(0x3e8)]
    string Arguments
    {
      [DispId(0x3e8), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.BStr)]
      get;
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x3e8)]
      [param: In, MarshalAs(UnmanagedType.BStr)]
      set;
    }
    [DispId(0x3e9)]
    string Description
    {
      [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
      [param: In, MarshalAs(UnmanagedType.BStr)]
      set;
    }
    [DispId(0x3ed)]
    string TargetPath
    {
      [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)][return: MarshalAs(UnmanagedType.BStr)]
      get;
      [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
      [param: In, MarshalAs(UnmanagedType.BStr)]
      set;
    }
    /// <summary>
    /// Save is the only method. The interface has no members for creating or opening the object.
    /// </summary>
    [DispId(0x7d1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void Save();
  }

}
