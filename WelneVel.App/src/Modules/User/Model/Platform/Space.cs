/*
 * Holds personal space settings read from JSON as plain strings: workspace and visit addresses, an
 * experience value, a picture address and one further address.
 */
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace WelneVel.App.Modules.User.Model.Platform
{
    public class Space
    {
        [JsonProperty("workspaceUrl")]
        public string WorkspaceUrl { get; set; }

        [JsonProperty("spaceVisitUrl")]
        public string SpaceVisitUrl { get; set; }

        [JsonProperty("edu_user_experience")]
        public string EduUserExperience { get; set; }

        [JsonProperty("personPicUrl")]
        public string PersonPicUrl { get; set; }

        [JsonProperty("esekUrl")]
        public string EsekUrl { get; set; }
    }
}
