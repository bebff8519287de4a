/*
 * Declares the Windows Script Host shortcut object as an IDispatch COM interface, so managed code
 * can read a shortcut's full name, set its description and target path, and then call Save to
 * write those changes. TypeIdentifier marks it as an embedded interop type that is matched to the
 * COM type by its GUID. XML-comment warnings are turned off for this file.
 */
#pragma warning disable 1591

namespace IWshRuntimeLibrary
{
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The interface describes WshShortcut object.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifierAttribute()]
    [DefaultMemberAttribute("FullName")]
    public interface IWshShortcut
    {
        
        /// <summary>
        /// Shortcut's fully qualified name.
        /// </summary>
        [DispIdAttribute(0)]
        string FullName
        {
            // InternalCall means no managed body runs: each access goes through IDispatch by the
            // given DispId, and strings are marshaled as BSTRs.
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(0)]
            [return: MarshalAsAttribute(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Shortcut description string.
        /// </summary>
        [DispIdAttribute(1001)]
        string Description
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(1001)]
            [return: MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            // A COM property's get and put share one dispatch ID, so the setter repeats the
            // getter's ID.
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(1001)]
            [param: InAttribute()]
            [param: MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Target path
        /// </summary>
        [DispIdAttribute(1005)]
        string TargetPath
        {
            // These IDs must match the COM object's members, or calls reach the wrong member or
            // fail.
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(1005)]
            [return: MarshalAsAttribute(UnmanagedType.BStr)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [DispIdAttribute(1005)]
            [param: InAttribute()]
            [param: MarshalAsAttribute(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Save shortcut.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(2001)]
        void Save();
    }
}
#pragma warning restore 1591
