namespace WelneVel.App.Tools.Controls.Resource
{
    internal interface IControlledResource
    {
        string FID { get; }
        string Source { get; }
        string DownloadUrl { get; }
    }

    /// <summary>
    /// Values follow declared order from 0, so inserting a member shifts later ones.
    /// </summary>
    public enum ResourceSource
    {
        Default,
        Xuekewang,
        Xueyouwang
    }
}
