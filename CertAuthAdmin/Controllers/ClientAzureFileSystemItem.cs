/*
 * Plain data holder implementing the DevExtreme IClientFileSystemItem interface. It describes one
 * file or directory entry: key, name, modification time, size and whether it has subdirectories.
 */
using System;
using System.Collections.Generic;
using CertAuthAdmin.Models;
using DevExtreme.AspNet.Mvc.FileManagement;
using DevExtreme.AspNet.Data.ResponseModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Extensions.Primitives;
using DevExtreme.AspNet.Mvc;

namespace CertAuthAdmin.Controllers
{
    public class ClientAzureFileSystemItem : IClientFileSystemItem
    {
        public ClientAzureFileSystemItem()
        {
            // CustomFields has no setter, so the constructor creates it empty and callers can add
            // entries without a null check.
            CustomFields = new Dictionary<string, object>();
        }
        public object Key { get; set; }
        public string Name { get; set; }
        public DateTime DateModified { get; set; }
        public bool IsDirectory { get; set; }
        public long Size { get; set; }
        public bool HasSubDirectories { get; set; }
        public IDictionary<string, object> CustomFields { get; }
    }
}
