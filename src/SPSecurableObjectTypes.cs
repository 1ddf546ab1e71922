namespace SharePointOTF
{
    /// <summary>
    /// The securable objects an SPObjectInfo can identify.
    /// </summary>
    public enum SPSecurableObjectTypes
    {
        Web,
        List,
        ListItem
    }
}
