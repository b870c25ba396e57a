public interface IBackButtonHandler
{
    /// <summary>
    /// True when the press was used, which stops BackButtonController trying older handlers.
    /// </summary>
    bool OnBackButton();
}
