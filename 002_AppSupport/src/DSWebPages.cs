/// <summary>
/// NoChange is 0, so a default value applies info to the current page without navigating.
/// </summary>
public enum DSWebPages
{
    NoChange,       // Don't navigate to any page, apply info to current page
    Register,       // Navigate to Registration page
    Login,          // Navigate to login page
    Logout,         // Navigate to logout page
    AcctMgt,        // Navigate to Account Management page
    ViewHost,       // Navigate to View Host page
    ViewKey,        // Navigate to View Key page
    Buy,            // Navigate to Buy page
}
