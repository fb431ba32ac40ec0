using System;
using System.Threading.Tasks;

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

    /// <summary>
    /// Access rules of a resource, by the site it comes from.
    /// </summary>
    internal static class InterfaceMethods
    {
        /// <summary>
        /// The platform's own resources are always open; those of a partner site need the
        /// authority for that site. Source holds the ResourceSource by name or number; anything
        /// else counts as Default.
        /// </summary>
        public static bool IsAuthorized(this IControlledResource resource)
        {
            ResourceSource source;
            if (!Enum.TryParse(resource.Source, true, out source))
                source = ResourceSource.Default;
            switch (source)
            {
                case ResourceSource.Xuekewang:
                    return App.HasAuthorityWithXuekewang;
                case ResourceSource.Xueyouwang:
                    return App.HasAuthorityWithXueyouwang;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The address to download the resource from; refused for a resource the user is not
        /// authorized for.
        /// </summary>
        public static Task<string> GetDownloadUrlAsync(this IControlledResource resource)
        {
            if (!resource.IsAuthorized())
                throw new UnauthorizedAccessException("无权下载该资源");
            return Task.FromResult(resource.DownloadUrl);
        }
    }
}
