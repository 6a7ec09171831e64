/*
 * Key names for the user and password login request variables.
 */
namespace DirectDataLink
{
    public static class LoginRequestVariables
    {
        public const string USERNAME = "user";
        public const string PASSWORD = "pwd";
    }
}
