/*
 * Describes the JSON body of the activeWindow POST, mapping camelCase keys onto these properties.
 * A Force of 0 makes the controller refuse activation in the cases where it would otherwise force
 * it, and the whole object is reserialized as the message data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PC.Server.Main;

public class ActiveWindowRequest
{
    /// <summary>
    /// 强制激活
    /// </summary>
    [JsonProperty(PropertyName = "force")]
    public int Force { get; set; }

    [JsonProperty(PropertyName = "user")] public ActiveWindowRequestUser User { get; set; }

    [JsonProperty(PropertyName = "attachment")]
    public JToken Attachment { get; set; }
}

public class ActiveWindowRequestUser
{
    [JsonProperty(PropertyName = "userId")]
    public string UserId { get; set; }

    [JsonProperty(PropertyName = "loginName")]
    public string LoginName { get; set; }

    [JsonProperty(PropertyName = "orgId")] public string OrgId { get; set; }

    [JsonProperty(PropertyName = "jwt")]
    public string Jwt { get; set; }

    [JsonProperty(PropertyName = "jwtRefresh")]
    public string JwtRefresh { get; set; }
}
