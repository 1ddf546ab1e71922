/*
 * Plain data holders for SharePoint content. An OTFSite carries its lists in OTFListCollection,
 * and each OTFList carries its items in OTFItemCollection. OTFRawListItem repeats item, list and
 * site fields in one flat record. Besides names and URLs kept as strings, the holders keep the
 * client-object-model ListItem, List and Web objects they describe. None of the collection
 * properties is created here, so each stays null until a caller assigns it. EnumSubSite is the
 * only class with any behavior.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace SharePointOTF
{
    /// <summary>
    /// Flat form of one item: item, list and site URLs sit beside the event fields, so one object
    /// holds what would otherwise need a walk up through OTFList and OTFSite.
    /// </summary>
    public class OTFRawListItem
    {
        //Item Property
        public string ItemName { get; set; }
        public string ItemAbsoluteURL { get; set; }
        public string ItemServerRelativeURL { get; set; }
        public string ItemParentURL { get; set; }

        //Site Property
        public string SiteCollectionURL { get; set; }

        //Diary Event Property
        public string Who { get; set; }
        /// <summary>
        /// Times are kept as text, as is SPOTFStartTime; nothing in these classes parses or checks
        /// their format.
        /// </summary>
        public string When { get; set; }
        public string SiteName { get; set; }
        public string SiteURL { get; set; }
        public string Operation { get; set; }
        public string ObjectType { get; set; }
        public string IP { get; set; }
        public string Severity { get; set; }
        public string Details { get; set; }
        public string What { get; set; }
        /// <summary>
        /// Reference to the client-object-model item beside its string copies; nothing here keeps
        /// the two in step.
        /// </summary>
        public ListItem listitem { get; set; }
        public string Error { get; set; }
        public string ListName { get; set; }
        public string CentralURL { get; set; }
        public string ComponentType { get; set; }
        public string SiteParentURL { get; set; }
        public string FileExtention { get; set; }
        /// <summary>
        /// The only integer field in this class; it is 0 until set.
        /// </summary>
        public int RecordID { get; set; }
        public string SPOTFStartTime { get; set; }
        public string ListAbsoluteURL { get; set; }
        public string ListServerRelativeURL { get; set; }
        public string ListParentURL { get; set; }
    }
    /// <summary>
    /// Lighter item record kept in OTFList.OTFItemCollection; unlike OTFRawListItem it has no list
    /// URLs, Details, What, record number or start time.
    /// </summary>
    public class OTFListItem
    {
        //Item Property
        public string ItemName { get; set; }
        public string ItemAbsoluteURL { get; set; }
        public string ItemServerRelativeURL { get; set; }
        public string ItemParentURL { get; set; }
        
        //Diary Event Property
        public string Who { get; set; }
        public string When { get; set; }
        public string SiteName { get; set; }
        public string SiteURL { get; set; }
        public string SiteCollectionURL { get; set; }
        public string Operation { get; set; }
        public string ObjectType { get; set; }
        public string IP { get; set; }
        public string Severity { get; set; }
        public ListItem listitem { get; set; }
        public string Error{get;set;}
        public string ListName { get; set; }
        public string FileExtention { get; set; }
    }
    public class OTFList
    {
        //List property
        public string ListName { get;set; }
        public string ListAbsoluteURL { get;set; }
        public string ListServerRelativeURL { get;set; }
        public string ListParentURL { get;set; }
        public string ListType { get; set; }
        public string ListBaseType { get; set; }
      
        //Site Property
        public string SiteName { get; set; }
        public string SiteURL { get; set; }
        public string SiteCollectionURL { get; set; }
       
        //Diary Event Property
        public string IP { get; set; }

        public List list { get; set; }
        public string Error { get; set; }
        public string EntityTypeName { get; set; }

        /// <summary>
        /// Items of this list; null until assigned, so readers must check before iterating.
        /// </summary>
        public List<OTFListItem> OTFItemCollection { get; set; }
        
    }

    public class OTFSite
    {
        //Site public property
        public string CentralURL { get; set; }
        public string ComponentType { get; set; }
        public string SiteName { get; set; }
        public string SiteAbsoluteURL { get; set; }
        public string SiteServerRelativeURL { get; set; }
        public string SiteParentURL { get; set; }
        public string SiteCollectionURL { get; set; }
        public string SiteType { get; set; }
        public string SiteBaseType { get; set; }
        public string SiteId { get; set; }

        //Diary Event Property
        public string IP { get; set; }

        /// <summary>
        /// Client-object-model Web for the site, kept beside the string fields that describe it.
        /// </summary>
        public Web web { get; set; }
        public int RecordID { get; set; }
        public string SPOTFStartTime { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// Defaults to false; nothing in these classes sets it.
        /// </summary>
        public bool bIsOnline { get; set; }
        public string UserName { get; set; }
        public string DecPassWord { get; set; }
        /// <summary>
        /// Lists of this site; like ObjSiteCollection below, it is null until assigned.
        /// </summary>
        public List<OTFList> OTFListCollection { get; set; }
        //Enumerated sub sites
        public List<EnumSubSite> ObjSiteCollection { get; set; }
    }

    /// <summary>
    /// class to store SubSite name
    /// </summary>
    public class EnumSubSite
    {
        /// <summary>
        /// Backing list for sub sites, created once per instance in the constructor and never
        /// replaced.
        /// </summary>
        List<EnumSubSite> objEnumSubSite;
        public EnumSubSite()
        {
            objEnumSubSite = new List<EnumSubSite>();
        }
        public string SubSiteName { get; set; }
        public string SubSiteURL { get; set; }

        /// <summary>
        /// Returns the same list object on each call, not a copy, so entries a caller adds stay in
        /// this instance.
        /// </summary>
        public List<EnumSubSite> GetSubSiteName()
        {
            return objEnumSubSite;
        }
    }
}
