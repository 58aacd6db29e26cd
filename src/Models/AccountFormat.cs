using System.Text.Json;

namespace Tormevo.PowerCampus.Administration.Models
{
    /// <summary>
    /// A user name format stored as JSON.
    /// </summary>
    public class AccountFormat
    {
        /// <summary>
        /// Returns the parsed format, or null where the text is not a JSON object.
        /// </summary>
        public static AccountFormat FromJson(string json)
        {
            try
            {
                using var document = JsonDocument.Parse(json ?? string.Empty);
                return document.RootElement.ValueKind == JsonValueKind.Object ? document.RootElement.Deserialize<AccountFormat>() : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
