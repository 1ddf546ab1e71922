/*
 * Identifying data for one SharePoint securable object: its name, Guid and integer ids, owning
 * site id, URLs, last change time and type.
 */
using System;
using Microsoft.SharePoint.Client;

namespace SharePointOTF
{
    public class SPObjectInfo
    {
        public string ObjectName { get; set; }
        public Guid ObjectId { get; set; }
        public int ObjectIdInt { get; set; }
        public Guid SiteId { get; set; }
        public string ClientContextUrl { get; set; }
        public string ObjectUrl { get; set; }
        public DateTime LastModified { get; set; }
        public SPSecurableObjectTypes ObjectType { get; set; }
    }
}
