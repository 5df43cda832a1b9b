/*
 * Supplies the login values MetadataCache uses to authenticate against Salesforce and to name its
 * per-user cache folder.
 */
namespace VallaZa.SFDC
{
    public interface ISfdcCredentials
    {
        string SecurityToken { get; }
        string Password { get; }
        string Username { get; }
        string consumerkey { get; }
        string consumersecret { get; }
        string Url { get; }
    }
}
