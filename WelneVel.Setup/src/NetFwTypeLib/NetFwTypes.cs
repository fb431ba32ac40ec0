// Written in place of the Windows Firewall COM type library (NetFwTypeLib interop) that FirewallHelper calls.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// TypeIdentifier with a scope GUID and a name marks this as an embedded interop type, so the
    /// runtime treats it as equivalent to the same-named type of the Windows Firewall type library.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_IP_PROTOCOL_")]
    public enum NET_FW_IP_PROTOCOL_
    {
        /// <summary>
        /// 6 and 17 are the IP protocol numbers of TCP and UDP; 256 lies outside the 0 to 255
        /// protocol range and stands for any protocol.
        /// </summary>
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17,
        NET_FW_IP_PROTOCOL_ANY = 256
    }

    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_SCOPE_")]
    public enum NET_FW_SCOPE_
    {
        /// <summary>
        /// Numbered from 0: ALL is 0, LOCAL_SUBNET 1 and CUSTOM 2; MAX, at 3, is one past the last
        /// real scope.
        /// </summary>
        NET_FW_SCOPE_ALL,
        NET_FW_SCOPE_LOCAL_SUBNET,
        NET_FW_SCOPE_CUSTOM,
        NET_FW_SCOPE_MAX
    }

    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_PROFILE_TYPE2_")]
    public enum NET_FW_PROFILE_TYPE2_
    {
        /// <summary>
        /// Bit flags combined into INetFwRule.Profiles, so DOMAIN|PRIVATE gives 3. ALL sets every
        /// bit below the sign bit and so covers every profile.
        /// </summary>
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4,
        NET_FW_PROFILE2_ALL = int.MaxValue
    }

    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_
    {
        /// <summary>
        /// BLOCK is 0 and ALLOW is 1, so the enum's default value is BLOCK.
        /// </summary>
        NET_FW_ACTION_BLOCK,
        NET_FW_ACTION_ALLOW,
        NET_FW_ACTION_MAX
    }

    /// <summary>
    /// With no arguments, TypeIdentifier takes the type's identity from its Guid attribute.
    /// ComImport makes the runtime supply the members through the COM object.
    /// </summary>
    [TypeIdentifier]
    [ComImport]
    [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    public interface INetFwRule
    {
        [DispId(1)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(3)]
        string ApplicationName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Protocol and Profiles are plain ints: callers cast a NET_FW_IP_PROTOCOL_ value, or an OR
        /// of NET_FW_PROFILE_TYPE2_ flags.
        /// </summary>
        [DispId(5)]
        int Protocol { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(13)]
        string InterfaceTypes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(14)]
        bool Enabled { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(16)]
        int Profiles { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(18)]
        NET_FW_ACTION_ Action { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    [TypeIdentifier]
    [ComImport]
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    public interface INetFwRules : IEnumerable
    {
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([MarshalAs(UnmanagedType.Interface), In] INetFwRule rule);

        /// <summary>
        /// DispId -4 is the COM enumerator id. The custom marshaler turns the returned IEnumVARIANT
        /// into an IEnumerator, so foreach over the rules works.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
