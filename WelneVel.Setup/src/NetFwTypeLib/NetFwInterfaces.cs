/*
 * Declares the managed COM interfaces that the setup code uses to read and change Windows Firewall
 * settings. A manager object leads to a local policy and its current profile, and from there to
 * collections of open ports and authorized programs. A second policy interface exposes the rule
 * collection and the per-profile inbound block switch. Each interface carries ComImport and a
 * Guid, so casting an object created from a firewall ProgID succeeds only when that object
 * supports the interface with that Guid. TypeIdentifier marks them for type equivalence, so an
 * identically identified definition elsewhere counts as the same type.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// One program entry in the older profile's authorized list; the setup code matches entries by
    /// ProcessImageFileName, ignoring case, and toggles Enabled instead of adding a duplicate.
    /// </summary>
    [TypeIdentifier]
    [ComImport]
    [Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050")]
    public interface INetFwAuthorizedApplication
    {
        /// <summary>
        /// Strings cross as BSTRs in both directions; Name is only a display label and plays no
        /// part in any lookup here.
        /// </summary>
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

        /// <summary>
        /// Full program path; this is the key GetAppAuth_Internal compares and the value the
        /// collection's Remove takes.
        /// </summary>
        [DispId(2)]
        string ProcessImageFileName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Setting true on an existing entry is how AddApp switches a program back on without
        /// creating a second entry.
        /// </summary>
        [DispId(6)]
        bool Enabled
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// Collection of authorized programs; foreach walks it through GetEnumerator.
    /// </summary>
    [TypeIdentifier]
    [ComImport]
    [Guid("644EFD52-CCF9-486C-97A2-39F352570B30")]
    public interface INetFwAuthorizedApplications : IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void Add(
          [MarshalAs(UnmanagedType.Interface), In] INetFwAuthorizedApplication app);

        /// <summary>
        /// Removes by image path rather than by entry object, so a caller needs only the path.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void Remove(
          [MarshalAs(UnmanagedType.BStr), In] string imageFileName);

        /// <summary>
        /// DispId -4 is the standard COM new-enum identifier; the custom marshaler wraps the
        /// returned IEnumVARIANT as an IEnumerator so foreach can walk the collection, each item
        /// arriving as object and then cast to the entry interface.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Root of the older firewall model; every older-API path in FirewallHelper starts here and
    /// walks LocalPolicy, then CurrentProfile.
    /// </summary>
    [TypeIdentifier]
    [ComImport]
    [Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    public interface INetFwMgr
    {
        [DispId(1)]
        INetFwPolicy LocalPolicy
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// One globally opened port; AddPort and IsAllowPort identify a port by Port plus Protocol, so
    /// the same number can appear once for TCP and once for UDP.
    /// </summary>
    [TypeIdentifier]
    [ComImport]
    [Guid("E0483BA0-47FF-4D9C-A6D6-7741D0B195F7")]
    public interface INetFwOpenPort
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
        NET_FW_IP_PROTOCOL_ Protocol { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(4)]
        int Port { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        /// <summary>
        /// AddPort sets the all-addresses scope on new entries only.
        /// </summary>
        [DispId(5)]
        NET_FW_SCOPE_ Scope { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(7)]
        bool Enabled { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
    }

    [TypeIdentifier]
    [ComImport]
    [Guid("C0E9D7FA-E07E-430A-B19A-090CE82D92E2")]
    public interface INetFwOpenPorts : IEnumerable
    {
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([MarshalAs(UnmanagedType.Interface), In] INetFwOpenPort Port);

        /// <summary>
        /// Takes the number and protocol pair rather than an entry object, matching how entries are
        /// identified.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([In] int portNumber, [In] NET_FW_IP_PROTOCOL_ ipProtocol);

        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    public interface INetFwPolicy
    {
        [DispId(1)]
        INetFwProfile CurrentProfile
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Newer policy object; FirewallHelper tries it first for program rules and uses it alone for
    /// the inbound block switch.
    /// </summary>
    [TypeIdentifier]
    [ComImport]
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    public interface INetFwPolicy2
    {
        /// <summary>
        /// IndexerName gives the C# indexer the COM property name BlockAllInboundTraffic; it is
        /// indexed by profile type, so each profile must be set separately.
        /// </summary>
        [IndexerName("BlockAllInboundTraffic")]
        [DispId(4)]
        bool this[[In] NET_FW_PROFILE_TYPE2_ profileType] { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(7)]
        INetFwRules Rules
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [TypeIdentifier]
    [ComImport]
    [Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
    public interface INetFwProfile
    {
        /// <summary>
        /// Reports the current profile only, not every profile.
        /// </summary>
        [DispId(2)]
        bool FirewallEnabled { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

        [DispId(8)]
        INetFwOpenPorts GloballyOpenPorts
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(10)]
        INetFwAuthorizedApplications AuthorizedApplications
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
