/*
 * Five setting kinds: theme, feedback, rating, privacy policy and terms.
 */
namespace PriteDor.Model
{
    public enum SettingType
    {
        THEME,
        PROVIDE_FEEDBACK,
        RATE_APP,
        PRIVACY_POLICY,
        TERMS_OF_SERVICE
    }
}
