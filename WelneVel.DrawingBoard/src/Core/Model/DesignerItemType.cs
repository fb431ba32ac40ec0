namespace WelneVel.DrawingBoard.Core.Model
{
    /// <summary>
    /// Kind of a board item (DesignerItem.ChildTypeExtend). The factory sets Media, Audio and
    /// ResourceType while the whiteboard reads Video, Songs and JXBFile/Board_Terminal/FileShow for
    /// the same items, and the link item is read as HyperLink: those names stand for the same values.
    /// </summary>
    public enum DesignerItemType
    {
        Text,
        TextBox,
        TextEditor,
        Image,
        Media,
        Video = Media,
        Audio,
        Songs = Audio,
        Flash,
        BroswerType,
        Other,
        ResourceType,
        JXBFile = ResourceType,
        Board_Terminal = ResourceType,
        FileShow = ResourceType,
        Url,
        HyperLink = Url,
        normalShape,
        twoNodesLine,
        Shape,
        Line,
        CustomizedShape,
        Youtube,
        TestQuestion,
        Table,
        PlateContent,
        PlateImage,
        PlateMedia,
        Group,
        Resource,
        MathFomulor,
        ReferenceMaterials,
        EnglishCard,
        Eduelement,
        TirResType,
    }
}
