#pragma warning disable 1591

namespace IWshRuntimeLibrary
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The Windows Script Host shell (ProgID WScript.Shell); only the member Dimmer calls.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("41904400-BE18-11D3-A28B-00104BD35090")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifierAttribute()]
    public interface IWshShell3
    {
        
        /// <summary>
        /// Create a shortcut object.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(1002)]
        [return: MarshalAsAttribute(UnmanagedType.IDispatch)]
        object CreateShortcut([InAttribute()] [MarshalAsAttribute(UnmanagedType.BStr)] string PathLink);
    }
}
#pragma warning restore 1591
