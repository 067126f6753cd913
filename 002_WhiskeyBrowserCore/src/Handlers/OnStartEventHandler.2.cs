namespace Whiskey.Browser.Core.Handlers
{
    #region Using Directives

    using global::Whiskey.Browser.Core.Events;
    using global::Whiskey.Browser.Core.Handlers;

    #endregion Using Directives

    #region Delegates

    /// <summary>
    /// Signature for start notifications; handlers get the raising object and an OnStartEventArgs.
    /// </summary>
    public delegate void OnStartEventHandler(object sender, OnStartEventArgs e);

    #endregion Delegates
}
