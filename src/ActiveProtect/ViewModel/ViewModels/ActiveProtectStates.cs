namespace ActiveProtect.ViewModel.ViewModels
{
    /// <summary>
    /// The pages of the menus window.
    /// </summary>
    public enum ActiveProtectStates
    {
        Statistics,
        Protocol,
        Settings
    }
}
