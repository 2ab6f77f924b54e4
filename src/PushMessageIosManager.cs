/// <summary>
/// Inherits every member unchanged, so its schedule and cancel calls do nothing.
/// </summary>
public class PushMessageIosManager : PushMessagePluginManager {}
