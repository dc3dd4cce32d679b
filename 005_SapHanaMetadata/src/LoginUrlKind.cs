namespace SapHana.Metadata {
  /// <summary>
  /// Which login URL SsoSettings.GetLoginUrl looks for: the embedded application link (App) or the
  /// identity provider's URL (LoginURL).
  /// </summary>
  internal enum LoginUrlKind {
    App,
    LoginURL
  }
}
