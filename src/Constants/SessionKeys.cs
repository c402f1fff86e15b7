namespace Dorrabex.EvneNo.Web.Constants
{
    /// <summary>
    /// Session key names. MagicUser holds the logged-in user's UserID.
    /// </summary>
    public static class SessionKeys
    {
        public const string MagicUser = "MagicUser";
    }
}
