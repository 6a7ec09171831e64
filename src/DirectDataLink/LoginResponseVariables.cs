/*
 * Key name for the roles variable in a login response.
 */
namespace DirectDataLink
{
    public static class LoginResponseVariables
    {
        public const string ROLES = "roles";
    }
}
