namespace B1CRBridge
{
    /// <summary>
    /// Object types of the documents a layout prints.
    /// </summary>
    internal enum LayoutDataInfoType
    {
        /// <summary>
        /// A draft document.
        /// </summary>
        reportTypeDraft = 112
    }
}
