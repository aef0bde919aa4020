namespace DNA.IO
{
    // 
    // Summary:
    //     Indicates the display type of the resource.
    public enum ResourceDisplaytype : int
    {
        //
        // Summary:
        //     The resource type is unspecified.
        Generic = 0,
        //
        // Summary:
        //     The resource is a domain.
        Domain = 1,
        //
        // Summary:
        //     The resource is a server.
        Server = 2,
        //
        // Summary:
        //     The resource is a share.
        Share = 3,
        //
        // Summary:
        //     The resource is a file.
        File = 4,
        //
        // Summary:
        //     The resource is a group.
        Group = 5,
        //
        // Summary:
        //     The resource is a network.
        Network = 6,
        //
        // Summary:
        //     The resource is the root of the network container.
        Root = 7,
        //
        // Summary:
        //     The resource is a shareable administrative resource.
        Shareadmin = 8,
        //
        // Summary:
        //     The resource is a directory.
        Directory = 9,
        //
        // Summary:
        //     The resource is a container for other resources.
        Tree = 10,
        //
        // Summary:
        //     Novell Directory Services (NDS) container object
        Ndscontainer = 11
    }

    // 
    // Summary:
    //     Indicates the scope of the enumeration.
    public enum ResourceScope : int
    {
        //
        // Summary:
        //     Enumerates currently connected resources.
        Connected = 0x00000001,
        //
        // Summary:
        //     Enumerates all resources on the network.
        GlobalNetwork = 0x00000002,
        //
        // Summary:
        //     Enumerates resources of the past connections
        Remembered = 0x00000003,
        //
        // Summary:
        //     Enumerates resources that the user recently accessed.
        Recent = 0x00000004,
        //
        // Summary:
        //     Enumerates resources of the share points entry, if the entry parameter indicates
        //     a server, or resources of the associated server entry, if the entry parameter
        //     indicates a share point.
        Context = 0x00000005
    }

    // 
    // Summary:
    //     Indicates the type of resource to enumerate.
    public enum ResourceType : int
    {
        //
        // Summary:
        //     Enumerate all resources.
        Any = 0x00000000,
        //
        // Summary:
        //     Enumerate disk resources.
        Disk = 0x00000001,
        //
        // Summary:
        //     Enumerate print resources.
        Print = 0x00000002,
        //
        // Summary:
        //     Windows Me and Windows 98 only: Enumerate reserved resources.
        Reserved = 0x00000008
    }


}
