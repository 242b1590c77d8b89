/*
 * Sources for a generated-by value: none, email address or user name.
 */
namespace WelroMex.New_Core.Types
{
    public enum GeneratedBySources
    {
        None,
        EmailAddress,
        UserName
    }
}
