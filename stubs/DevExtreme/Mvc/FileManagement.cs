// Stand-in for the DevExtreme ASP.NET server libraries, written from this program's callers:
// the shape of one file or folder that the file manager widget shows.
using System;
using System.Collections.Generic;

namespace DevExtreme.AspNet.Mvc.FileManagement
{
    public interface IClientFileSystemItem
    {
        object Key { get; }
        string Name { get; }
        DateTime DateModified { get; }
        bool IsDirectory { get; }
        long Size { get; }
        bool HasSubDirectories { get; }
        IDictionary<string, object> CustomFields { get; }
    }
}
